using System;



using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;



using CurseOfTheCrescentIsleDX.ScreenManagerGroup;



namespace CurseOfTheCrescentIsleDX.Screens

{

    /// <summary>

    /// Helper class represents a single entry in a MenuScreen. By default this

    /// just draws the entry text string, but it can be customized to display menu

    /// entries in different ways. This also provides an event that will be raised

    /// when the menu entry is selected.

    /// </summary>

    class MenuEntry

    {

        #region Properties



        /// <summary>

        /// Gets or sets the text of this menu entry.

        /// </summary>

        public string Text
        {
            get { return text; }
            set { text = value; }
        }



        /// <summary>

        /// Gets or sets the position at which to draw this menu entry.

        /// </summary>

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }



        /// <summary>
        /// Only stores the flag; nothing in this class reads it.
        /// </summary>
        public bool isHighlighted
        {
            get { return highlighted; }
            set { highlighted = value; }
        }

        #endregion



        #region Events


        /// <summary>
        /// This event is raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        public event EventHandler<PlayerIndexEventArgs> MenuPress;

        public event EventHandler<PlayerIndexEventArgs> Plus;
        public event EventHandler<PlayerIndexEventArgs> Minus;


        /// <summary>

        /// Method for raising the Plus event.

        /// </summary>

        protected internal virtual void OnPlus(PlayerIndex playerIndex)

        {

            // Raising an event with no subscribers does nothing. The same null check guards the
            // other three events.
            if (Plus != null)

                Plus(this, new PlayerIndexEventArgs(playerIndex));

        }

        /// <summary>

        /// Method for raising the Minus event.

        /// </summary>

        protected internal virtual void OnMinus(PlayerIndex playerIndex)

        {

            if (Minus != null)

                Minus(this, new PlayerIndexEventArgs(playerIndex));

        }

        /// <summary>

        /// Method for raising the Selected event.

        /// </summary>

        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)

        {

            if (Selected != null)

                Selected(this, new PlayerIndexEventArgs(playerIndex));

        }


        /// <summary>

        /// Method for raising the MenuPress event.

        /// </summary>

        protected internal virtual void OnMenuPress(PlayerIndex playerIndex)

        {

            if (MenuPress != null)

                MenuPress(this, new PlayerIndexEventArgs(playerIndex));

        }

        #endregion



        #region Fields



        string text;


        /// <summary>
        /// Kept in the range 0 to 1 by Update.
        /// </summary>
        float selectionFade;

        Vector2 position;

        Boolean highlighted;
        /// <summary>
        /// This constructor leaves the position at (0,0) until Position is set.
        /// </summary>
        public MenuEntry(string text)

        {

            this.text = text;



            highlighted = false;

        }



        public MenuEntry(string text, Vector2 position)

        {

            this.text = text;
            this.position = position;


            highlighted = false;

        }


        #endregion



        #region Methods





        /// <summary>

        /// Updates the menu entry.

        /// </summary>

        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)

        {

            // there is a fade in fade out before selecting the next menu

            // when cylcing through the options


            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;



            // At 4 units per second a full fade takes 0.25 s. At 60 fps each frame moves about
            // 0.067, so 0 to 1 takes 15 frames. Min and Max hold the value in the range 0 to 1.
            if (isSelected)

                selectionFade = Math.Min(selectionFade + fadeSpeed, 1f);

            else

                selectionFade = Math.Max(selectionFade - fadeSpeed, 0f);

        }



        /// <summary>

        /// Draws the menu entry. This can be overridden to customize the appearance.

        /// </summary>

        public virtual void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)

        {

            // Draw the selected entry in yellow, otherwise white.

            Color color = isSelected ? Color.Yellow : Color.White;





            double time = gameTime.TotalGameTime.TotalSeconds;


            float pulsate = (float)Math.Sin(time * 6) + 0f;



            // Modify the alpha to fade text out during transitions.

            color *= screen.TransitionAlpha;



            // Draw text from the top left of its position.

            ScreenManager screenManager = screen.ScreenManager;

            SpriteBatch spriteBatch = screenManager.SpriteBatch;

            SpriteFont font = screenManager.Font;


            // A zero origin makes Position the top-left corner of the text.
            Vector2 origin = new Vector2(0, 0);


            float scale = 1;





            // Begin is never called here, so the owning screen must have already begun the
            // SpriteBatch. This call only queues the string.
            spriteBatch.DrawString(font, text, position, color, 0, origin, scale, SpriteEffects.None, 1f);
        }



        /// <summary>

        /// Queries how much space this menu entry requires.

        /// </summary>

        public virtual int GetHeight(MenuScreen screen)

        {

            // Always one font line high, whatever the text holds.
            return screen.ScreenManager.Font.LineSpacing;

        }



        /// <summary>

        /// Queries how wide the entry is, used for centering on the screen.

        /// </summary>

        public virtual int GetWidth(MenuScreen screen)
        {
            // Unscaled font width, which matches the scale of 1 that Draw uses.
            return (int)screen.ScreenManager.Font.MeasureString(Text).X;
        }

        #endregion
    }

}
