using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// Plays the "Credits" cutscene of Config.xml page by page: each page's background animation,
    /// song and text. Enter turns the page; Escape, or Enter on the last page, goes back to the
    /// menu beneath.
    /// </summary>
    public class CreditsScreen : GameScreen
    {
        #region Fields


        // The cutscene list holds three strings a page: background, song, text.
        private List<string> pages;
        private int pageIndex;

        private AnimatedSprite background;
        private string text;

        #endregion

        #region Initialization

        public CreditsScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            pages = Global.cutsceneDictionary["Credits"];
            pageIndex = 0;
            ShowPage();
        }

        #endregion

        #region Pages

        private int PageCount
        {
            get { return pages.Count / 3; }
        }

        /// <summary>
        /// Sets up the background, song and text of the current page.
        /// </summary>
        private void ShowPage()
        {
            background = new AnimatedSprite(Vector2.Zero, ScreenManager.SpriteSheet, Animation.getAnimation(pages[pageIndex * 3]));
            string songName = pages[pageIndex * 3 + 1];
            // A page with the same song as the one before lets it play on.
            if (!ScreenManager.audioManager.IsSoundActive(songName, true))
            {
                ScreenManager.audioManager.StopAllSounds();
                ScreenManager.audioManager.PlaySound(songName, .5f, 0f, 0f, true, true, 0);
            }
            text = pages[pageIndex * 3 + 2];
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Enter turns the page (on the last one it leaves); Escape leaves.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (pageIndex + 1 < PageCount)
                {
                    pageIndex++;
                    ShowPage();
                }
                else
                {
                    Leave();
                }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Leave();
            }
        }

        /// <summary>
        /// Stops the credits music and fades back to the menu beneath.
        /// </summary>
        private void Leave()
        {
            ScreenManager.audioManager.StopAllSounds();
            ExitScreen();
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            background.Update(gameTime);
        }

        /// <summary>
        /// The background, then the page's text centred near the bottom of the view.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Matrix globalTransformation = Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));
            Vector2 viewSize = new Vector2(Global.ScreenWidth / Global.CameraScale.X, Global.ScreenHeight / Global.CameraScale.Y);
            Vector2 textSize = ScreenManager.Font.MeasureString(text);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.Default, RasterizerState.CullNone, null, globalTransformation);
            background.Color = Color.White * TransitionAlpha;
            background.Draw(spriteBatch);
            spriteBatch.DrawString(ScreenManager.Font, text, new Vector2((int)((viewSize.X - textSize.X) / 2), (int)(viewSize.Y - textSize.Y - 8)), Color.White * TransitionAlpha);
            spriteBatch.End();
        }

        #endregion
    }
}
