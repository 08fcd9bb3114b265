using System;



using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;



using CurseOfTheCrescentIsleDX.Common;

using CurseOfTheCrescentIsleDX.ScreenManagerGroup;



namespace CurseOfTheCrescentIsleDX.Screens

{

    /// <summary>

    /// A popup message box screen, used to display "are you sure?"

    /// confirmation messages.

    /// </summary>

    class MessageBoxScreen : ScreenManagerGroup.GameScreen

    {

        #region Fields



        string message;

        #endregion



        #region Events


        /// <summary>
        /// Raised before ExitScreen, so handlers run while the popup is still in the screen list.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;

        public event EventHandler<PlayerIndexEventArgs> Cancelled;



        #endregion



        #region Initialization

        /// <summary>
        /// Constructor automatically includes the standard "A=ok, B=cancel"
        /// usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message) : this(message, true)
        {

        }



        /// <summary>

        /// Constructor lets the caller specify whether to include the standard

        /// "A=ok, B=cancel" usage text prompt.

        /// </summary>

        public MessageBoxScreen(string message, bool includeUsageText)

        {

            if (includeUsageText)

            {

                // Two line breaks put the prompt below the message with blank lines between.
                const string usageText = "\n\nEnter  = OK\n\nEscape  = CANCEL";

                this.message = message + usageText;

            }

            else

            {

                this.message = message;

            }



            // Marks this as a popup shown over the screens beneath it instead of replacing them.
            IsPopup = true;



            TransitionOnTime = TimeSpan.FromSeconds(0.2);

            TransitionOffTime = TimeSpan.FromSeconds(0.2);

        }



        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
        }


        #endregion



        #region Handle Input



        /// <summary>

        /// Responds to user input, accepting or cancelling the message box.

        /// </summary>

        public override void HandleInput(InputState input)

        {

            PlayerIndex playerIndex;



            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))

            {

                if (Accepted != null)

                    Accepted(this, new PlayerIndexEventArgs(playerIndex));



                // Because of the else-if, select wins when select and cancel arrive on the same
                // frame.
                ExitScreen();

            }

            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))

            {

                if (Cancelled != null)

                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));



                ExitScreen();

            }



        }





        #endregion



        #region Update and Draw


        /// <summary>

        /// Draws the message box.

        /// </summary>

        public override void Draw(GameTime gameTime)

        {
            // Darken down any other screens that were drawn beneath the popup.

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // At full alpha the screens behind are darkened by 2/3. Halfway through the transition
            // the factor is 0.5 * 2/3 = 0.33.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2f / 3);


            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);


            // Place the message text near the top left corner.

            Vector2 textSize = font.MeasureString(message);

            // Given in scaled units, so with a camera scale of 2 the text lands at (20,20) on
            // screen.
            Vector2 textPosition = new Vector2(10, 10);



            // The background includes a border somewhat larger than the text itself.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - 32, (int)textPosition.Y - 16,
                                                  (int)textSize.X + 32 * 2,
                                                  (int)textSize.Y + 16 * 2);


            // The text fades with the transition over the 0.2 s set in the constructor.
            Color color = Color.White * TransitionAlpha;


            Matrix matrix = Matrix.Identity
                * Matrix.CreateTranslation(0, 0, 0)
                * Matrix.CreateRotationZ(0)
                * Matrix.CreateTranslation(0, 0, 0)
                * Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));





            spriteBatch.Begin(SpriteSortMode.BackToFront,
                                          BlendState.NonPremultiplied,
                                          SamplerState.PointClamp,
                                          DepthStencilState.Default,
                                          RasterizerState.CullNone, null, matrix);


            // Draw the string.

            spriteBatch.DrawString(font, message, textPosition, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 1f);



            spriteBatch.End();



        }





        #endregion

    }

}
