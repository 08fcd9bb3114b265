using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// Title prompt over the background. Enter/Space (gamepad Start/A) opens the main menu.
    /// </summary>
    public class PressStartScreen : GameScreen
    {
        #region Fields

        private const string prompt = "PRESS ENTER";

        #endregion

        #region Initialization

        public PressStartScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Puts the main menu over the background and leaves; the pressing player controls it.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                ScreenManager.AddScreen(new MainMenuScreen(), playerIndex);
                ExitScreen();
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// The prompt, centred low in the scaled layout, blinking slowly.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            Matrix globalTransformation = Matrix.Identity *
                                          Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));

            Vector2 layoutSize = new Vector2(viewport.Width / Global.CameraScale.X, viewport.Height / Global.CameraScale.Y);
            Vector2 textSize = font.MeasureString(prompt);
            Vector2 textPosition = new Vector2((float)Math.Floor((layoutSize.X - textSize.X) / 2f),
                                               (float)Math.Floor(layoutSize.Y * 2f / 3f));

            // Shown for most of each second, so it blinks without being hard to read.
            double seconds = gameTime.TotalGameTime.TotalSeconds;
            float blink = (seconds % 1.0) < 0.75 ? 1f : 0.35f;
            Color color = Color.White * (TransitionAlpha * blink);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.Default, RasterizerState.CullNone, null, globalTransformation);
            spriteBatch.DrawString(font, prompt, textPosition, color);
            spriteBatch.End();
        }

        #endregion
    }
}
