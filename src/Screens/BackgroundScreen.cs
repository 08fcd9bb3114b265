using System;
using Microsoft.Xna.Framework;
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

        #endregion

        #region Initialization

        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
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

        /// <summary>
        /// It is the bottom screen, so clearing to its colour is drawing it over the black.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(backgroundColor * TransitionAlpha);
        }

        #endregion
    }
}
