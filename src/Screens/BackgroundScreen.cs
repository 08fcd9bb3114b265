using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// A plain backdrop at the bottom of the title and menu screens. It stays drawn while menus
    /// cover it.
    /// </summary>
    public class BackgroundScreen : GameScreen
    {
        #region Fields

        private static readonly Color backgroundColor = new Color(24, 20, 48);

        // 1x1 white, stretched over the viewport and tinted.
        private Texture2D blankTexture;

        #endregion

        #region Initialization

        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            blankTexture = new Texture2D(ScreenManager.GraphicsDevice, 1, 1);
            blankTexture.SetData(new Color[] { Color.White });
        }

        public override void UnloadContent()
        {
            if (blankTexture != null)
            {
                blankTexture.Dispose();
                blankTexture = null;
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Never counts itself covered, so the menus above do not fade it out.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            spriteBatch.Begin();
            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), backgroundColor * TransitionAlpha);
            spriteBatch.End();
        }

        #endregion
    }
}
