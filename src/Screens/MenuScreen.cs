using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// Base of the menus: a list of entries, each drawn where its Position says, one of them
    /// selected. Up/Down move the selection (wrapping), Enter/Space select, Escape cancels and
    /// Left/Right are the selected entry's Minus/Plus.
    /// </summary>
    internal abstract class MenuScreen : GameScreen
    {
        #region Fields

        private List<MenuEntry> menuEntries = new List<MenuEntry>();
        private int selectedEntry = 0;
        private string menuTitle;

        #endregion

        #region Properties

        /// <summary>
        /// Subclasses add their entries here; the order is the selection order.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// An empty title draws nothing at the top.
        /// </summary>
        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Moves the selection and passes select, cancel, minus and plus on.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input.IsMenuUp(ControllingPlayer))
            {
                selectedEntry--;
                if (selectedEntry < 0)
                {
                    selectedEntry = menuEntries.Count - 1;
                }
            }

            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = 0;
                }
            }

            // One action a frame; select wins over cancel, cancel over minus and plus.
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
            else if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                OnMinus(selectedEntry, playerIndex);
            }
            else if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                OnPlus(selectedEntry, playerIndex);
            }
        }

        /// <summary>
        /// Raises the entry's MenuPress, then its Selected event.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[entryIndex].OnMenuPress(playerIndex);
            menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }

        /// <summary>
        /// Left on an entry: raises its Minus event.
        /// </summary>
        protected virtual void OnMinus(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[entryIndex].OnMinus(playerIndex);
        }

        /// <summary>
        /// Right on an entry: raises its Plus event.
        /// </summary>
        protected virtual void OnPlus(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[entryIndex].OnPlus(playerIndex);
        }

        /// <summary>
        /// Escape: leaves the menu, showing the screen beneath again.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// The same as Escape, for hooking to an entry ("BACK") with entry.Selected += OnCancel.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Lets every entry fade its selection in or out.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].isHighlighted = (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        /// <summary>
        /// Draws the entries at their positions and the title centred at the top, in the
        /// unscaled 320-wide layout enlarged by the camera scale.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            Matrix globalTransformation = Matrix.Identity *
                                          Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.Default, RasterizerState.CullNone, null, globalTransformation);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                menuEntries[i].Draw(this, i == selectedEntry, gameTime);
            }

            if (!string.IsNullOrEmpty(menuTitle))
            {
                // Centred across the view as the scaled layout sees it (320 wide at 1280 and scale 4).
                float layoutWidth = viewport.Width / Global.CameraScale.X;
                Vector2 titleSize = font.MeasureString(menuTitle);
                Vector2 titlePosition = new Vector2((float)Math.Floor((layoutWidth - titleSize.X) / 2f), 4);
                Color titleColor = Color.White * TransitionAlpha;

                spriteBatch.DrawString(font, menuTitle, titlePosition, titleColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            }

            spriteBatch.End();
        }

        #endregion
    }
}
