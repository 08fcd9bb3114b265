using System;



using Microsoft.Xna.Framework;



using Microsoft.Xna.Framework.Graphics;





using CurseOfTheCrescentIsleDX.Common;



namespace CurseOfTheCrescentIsleDX.Screens

{

    /// <summary>

    /// The loading screen coordinates transitions between the menu system and the

    /// game itself. Normally one screen will transition off at the same time as

    /// the next screen is transitioning on, but for larger transitions that can

    /// take a longer time to load their data, we want the menu system to be entirely

    /// gone before we start loading the game. This is done as follows:

    /// 

    /// - Tell all the existing screens to transition off.

    /// - Activate a loading screen, which will transition on at the same time.

    /// - The loading screen watches the state of the previous screens.

    /// - When it sees they have finished transitioning off, it activates the real

    ///   next screen, which may take a long time to load its data. The loading

    ///   screen will be the only thing displayed while this load is taking place.

    /// </summary>

    class LoadingScreen : ScreenManagerGroup.GameScreen

    {
        #region Fields

        /// <summary>
        /// When true, Draw shows the "WAIT..." text while the old screens close; when false, this
        /// screen draws nothing.
        /// </summary>
        bool loadingIsSlow;

        /// <summary>
        /// Only Draw sets this and only Update reads it, so the load runs on the Update after a
        /// frame was drawn with this screen alone.
        /// </summary>
        bool otherScreensAreGone;



        /// <summary>
        /// May hold nulls, which are skipped. Screens are added in array order. An empty array just
        /// removes this screen.
        /// </summary>
        ScreenManagerGroup.GameScreen[] screensToLoad;


        #endregion



        #region Initialization


        /// <summary>
        /// The constructor is private: loading screens should
        /// be activated via the static Load method instead.
        /// </summary>
        private LoadingScreen(ScreenManagerGroup.ScreenManager screenManager, bool loadingIsSlow,
          ScreenManagerGroup.GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;

            this.screensToLoad = screensToLoad;


            // Over these 0.5 s TransitionAlpha rises from 0 to 1, fading the "WAIT..." text in.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>

        /// Activates the loading screen.

        /// </summary>

        public static void Load(ScreenManagerGroup.ScreenManager screenManager, bool loadingIsSlow,
                                PlayerIndex? controllingPlayer, params ScreenManagerGroup.GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.

            foreach (ScreenManagerGroup.GameScreen screen in screenManager.GetScreens())

                screen.ExitScreen();


            // Create and activate the loading screen.

            LoadingScreen loadingScreen = new LoadingScreen(screenManager,
                                                            loadingIsSlow, screensToLoad);


            // Added after the exit loop, so this screen is not in the list GetScreens returned and
            // is not told to exit. Screens loaded later take controllingPlayer from it.
            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }


        #endregion

        

        #region Update and Draw



        /// <summary>

        /// Updates the loading screen.

        /// </summary>

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)

        {

            // Runs first so the transition state is current before the flag is acted on.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);


            // If all the previous screens have finished transitioning

            // off, it is time to actually perform the load.

            if (otherScreensAreGone)

            {

                // Removed before the new screens are added, so it never sits in the list alongside
                // them.
                ScreenManager.RemoveScreen(this);


                foreach (var screen in screensToLoad)

                {

                    // Null entries are allowed and simply skipped.
                    if (screen != null)

                    {

                        ScreenManager.AddScreen(screen, ControllingPlayer);

                    }

                }



                // Once the load has finished, we use ResetElapsedTime to tell

                // the  game timing mechanism that we have just finished a very

                // long frame, and that it should not try to catch up.

                ScreenManager.Game.ResetElapsedTime();
            }

        }


        /// <summary>

        /// Draws the loading screen.

        /// </summary>

        public override void Draw(GameTime gameTime)

        {
            // If we are the only active screen, that means all the previous screens

            // must have finished transitioning off. We check for this in the Draw

            // method, rather than in Update, because it isn't enough just for the

            // screens to be gone: in order for the transition to look good we must

            // have actually drawn a frame without them before we perform the load.

            if ((ScreenState == ScreenManagerGroup.ScreenState.Active) &&

                (ScreenManager.GetScreens().Length == 1))

            {

                // Checked here rather than in Update. The load starts on the next Update, once a
                // frame without the old screens has been drawn.
                otherScreensAreGone = true;

            }


            // draw the text.


            if (loadingIsSlow)
            {

                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

                SpriteFont font = ScreenManager.Font;


                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

                Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

                Vector2 textSize = font.MeasureString("WAIT...");

                // Centring is worked out in viewport pixels and then divided by the camera scale,
                // because the matrix scales back up. With a 1280x720 viewport, text 80x20 and
                // scale 2: (1200,700)/2/2 = (300,175), plus (60,50) gives (360,225), drawn at
                // (720,450). The X scale is used for both axes.
                Vector2 textPosition = (viewportSize - textSize) / 2f / Global.CameraScale.X + new Vector2(60, 50);


                Color color = Color.White * TransitionAlpha;


                // The zero translations and zero rotation leave points unchanged, so only the
                // camera scale has an effect.
                Matrix matrix = Matrix.Identity
                      * Matrix.CreateTranslation(0, 0, 0)
                      * Matrix.CreateRotationZ(0)
                      * Matrix.CreateTranslation(0, 0, 0)
                      * Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));


                // Point sampling keeps the scaled-up font crisp instead of blurring it.
                spriteBatch.Begin(SpriteSortMode.BackToFront,
                                          BlendState.NonPremultiplied,
                                          SamplerState.PointClamp,
                                          DepthStencilState.Default,
                                          RasterizerState.CullNone, null, matrix);


                // Draw the string.

                spriteBatch.DrawString(font, "WAIT...", textPosition, color, 0, Vector2.Zero, 1f, SpriteEffects.None, 1f);



                spriteBatch.End();
            }

        }



        #endregion

    }

}
