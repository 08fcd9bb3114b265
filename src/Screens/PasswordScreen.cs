/*
 * A letter-grid menu for typing a four-character password that chooses the starting level of a new
 * story game. The first 26 entries are the letters A to Z, laid out five to a row, and each one
 * writes its first character into the leftmost '-' slot. BACKSPACE turns the rightmost filled slot
 * back into '-'. ENTER first checks a fixed set of words that only set a reply, then asks
 * LevelTransitionManager for a level, and either shows a failure message or loads a
 * GameplayScreen. Draw overlays the current password and message on top of the menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

namespace CurseOfTheCrescentIsleDX.Screens
{
    class PasswordScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// Passed on to the GameplayScreen when a password succeeds.
        /// </summary>
        CurseOfTheCrescentIsleDX.Common.PlayerSelection playerSelection;

        // Choose what level to start a new game on
        string password = "----";
        /// <summary>
        /// The latest feedback from enter, drawn in red below the grid; typing does not clear it.
        /// </summary>
        string message = "";
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor for the Password Menu.
        /// Adds in the values for the menu entries, and hooks the selection function to them.
        /// </summary>
        public PasswordScreen(CurseOfTheCrescentIsleDX.Common.PlayerSelection playerSelection) : base("")
        {
            this.playerSelection = playerSelection;
            // The grid's x steps by 10 from 20 to 60 across five columns, and y steps by 15 per
            // row from 20; for example, "H" sits in column 2 of row 1 at (40, 35).
            MenuEntry spacer0 = new MenuEntry("A", new Vector2(20, 20));
            MenuEntry spacer1 = new MenuEntry("B", new Vector2(30, 20));
            MenuEntry spacer2 = new MenuEntry("C", new Vector2(40, 20));
            MenuEntry spacer3 = new MenuEntry("D", new Vector2(50, 20));
            MenuEntry spacer4 = new MenuEntry("E", new Vector2(60, 20));

            MenuEntry spacer5 = new MenuEntry("F", new Vector2(20, 35));
            MenuEntry spacer6 = new MenuEntry("G", new Vector2(30, 35));
            MenuEntry spacer7 = new MenuEntry("H", new Vector2(40, 35));
            MenuEntry spacer8 = new MenuEntry("I", new Vector2(50, 35));
            MenuEntry spacer9 = new MenuEntry("J", new Vector2(60, 35));

            MenuEntry spacer10 = new MenuEntry("K", new Vector2(20, 50));
            MenuEntry spacer11 = new MenuEntry("L", new Vector2(30, 50));
            MenuEntry spacer12 = new MenuEntry("M", new Vector2(40, 50));
            MenuEntry spacer13 = new MenuEntry("N", new Vector2(50, 50));
            MenuEntry spacer14 = new MenuEntry("O", new Vector2(60, 50));

            MenuEntry spacer15 = new MenuEntry("P", new Vector2(20, 65));
            MenuEntry spacer16 = new MenuEntry("Q", new Vector2(30, 65));
            MenuEntry spacer17 = new MenuEntry("R", new Vector2(40, 65));
            MenuEntry spacer18 = new MenuEntry("S", new Vector2(50, 65));
            MenuEntry spacer19 = new MenuEntry("T", new Vector2(60, 65));

            MenuEntry spacer20 = new MenuEntry("U", new Vector2(20, 80));
            MenuEntry spacer21 = new MenuEntry("V", new Vector2(30, 80));
            MenuEntry spacer22 = new MenuEntry("W", new Vector2(40, 80));
            MenuEntry spacer23 = new MenuEntry("X", new Vector2(50, 80));
            MenuEntry spacer24 = new MenuEntry("Y", new Vector2(60, 80));

            MenuEntry spacer25 = new MenuEntry("Z", new Vector2(20, 95));
            // BACKSPACE and ENTER get their own handlers here and land at indexes 26 and 27, so
            // the letter loop below never reaches them.
            MenuEntry spacer26 = new MenuEntry("BACKSPACE", new Vector2(20, 110));
            spacer26.Selected += backspace;
            MenuEntry spacer27 = new MenuEntry("ENTER", new Vector2(160,110));
            spacer27.Selected += enter;

            MenuEntries.Add(spacer0);
            MenuEntries.Add(spacer1);
            MenuEntries.Add(spacer2);
            MenuEntries.Add(spacer3);
            MenuEntries.Add(spacer4);
            MenuEntries.Add(spacer5);
            MenuEntries.Add(spacer6);
            MenuEntries.Add(spacer7);
            MenuEntries.Add(spacer8);
            MenuEntries.Add(spacer9);
            MenuEntries.Add(spacer10);
            MenuEntries.Add(spacer11);
            MenuEntries.Add(spacer12);
            MenuEntries.Add(spacer13);
            MenuEntries.Add(spacer14);
            MenuEntries.Add(spacer15);
            MenuEntries.Add(spacer16);
            MenuEntries.Add(spacer17);
            MenuEntries.Add(spacer18);
            MenuEntries.Add(spacer19);
            MenuEntries.Add(spacer20);
            MenuEntries.Add(spacer21);
            MenuEntries.Add(spacer22);
            MenuEntries.Add(spacer23);
            MenuEntries.Add(spacer24);
            MenuEntries.Add(spacer25);
            MenuEntries.Add(spacer26);
            MenuEntries.Add(spacer27);

            // Relies on the order of the adds: indexes 0 to 25 are exactly the A to Z entries.
            for (int i = 0; i < 26; i++)
            {
                MenuEntries[i].Selected += letter_Selected;
            }

            // Added after the loop at index 28, so it gets only OnCancel and not the letter
            // handler.
            MenuEntry spacer28 = new MenuEntry("BACK", new Vector2(20, 125));
            spacer28.Selected += OnCancel;

            MenuEntries.Add(spacer28);
        }

        /// <summary>
        /// Takes the first character of the sender's text; once no '-' is left, further letters are
        /// ignored. For example, "----" plus C gives "C---".
        /// </summary>
        void letter_Selected(object sender, PlayerIndexEventArgs e)
        {
            string letter = ((MenuEntry) sender).Text;

            for (int i = 0; i < password.Length; i++)
            {
                if (password[i] == '-')
                {
                    char[] chars = letter.ToCharArray();
                    // Inserting and then removing the next character replaces slot i in place and
                    // keeps the length at 4; for example, A at i = 1 turns "C---" into "CA---" and
                    // then "CA--".
                    password = password.Insert(i, chars[0].ToString());
                    password = password.Remove(i+1, 1);
                    return;
                }
            }
        }


        void backspace(object sender, PlayerIndexEventArgs e)
        {
            // Scans from the right and resets the first filled slot, so "CA--" becomes "C---"; an
            // all-dash password is left unchanged.
            for (int i = password.Length -1; i > -1; i--)
            {
                if (password[i] != '-')
                {
                    password = password.Remove(i, 1);
                    password = password.Insert(i, "-");
                    return;
                }
            }
        }

        void enter(object sender, PlayerIndexEventArgs e)
        {
            #region Chicken Easter egg

            // Each of these fixed words sets a reply and returns before any level lookup, so none
            // of them starts a game.
            if (password == "FUCK")
            {
                message = "KISS YOUR MOTHER WITH THAT MOUTH?";
                return;
            }
            else if (password == "SHIT")
            {
                message = "YOUR MAMA!";
                return;
            }
            else if (password == "PISS")
            {
                message = "INDEED.";
                return;
            }
            else if (password == "CUNT")
            {
                message = "THAT WORD DEMEANS US BOTH.";
                return;
            }
            else if (password == "TITS")
            {
                message = "SHAKING MY HEAD.";
                return;
            }
            else if (password == "DICK")
            {
                message = "HURR HURR HURR.";
                return;
            }
            else if (password == "POOP")
            {
                message = "GOES IN THE POTTY, YOUNG MAN";
                return;
            }
            #endregion

            #region Level Transition
            LevelProcessing.LevelNameEnum level = LevelProcessing.LevelTransitionManager.getStageName(this.password);

            // Failure is the value that means the password matched no stage; the screen stays
            // open, showing the message.
            if (level == LevelProcessing.LevelNameEnum.Failure)
            {
                message = "PASSWORD FAILED.";
                return;
            }

            //Call a new game
            LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                new GameplayScreen(1, playerSelection, level, Common.GameModeType.StoryMode));
            #endregion
        }

        #endregion

        #region Handle Input

        public override void Draw(GameTime gameTime)
        {

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            
            // The base draws the menu entries first; this method then draws a second batch on top
            // of them.
            base.Draw(gameTime);

            // Scale only, the same transform the menu layout uses, so the text lines up with the
            // grid.
            Matrix globalTransformation = Matrix.Identity *
                                  Matrix.CreateTranslation(0, 0, 0) * Matrix.CreateRotationZ(0) * Matrix.CreateTranslation(0, 0, 0) * 
                                  Matrix.CreateScale(new Vector3(Common.Global.CameraScale.X, Common.Global.CameraScale.Y, 1));

            spriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.Default, RasterizerState.CullNone, null,globalTransformation);
            
            // The password sits to the right of the grid, and the message sits below BACK, which
            // is at y 125.
            spriteBatch.DrawString(font, password, new Vector2(100, 20), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            spriteBatch.DrawString(font, message, new Vector2(20, 155), Color.Red, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            spriteBatch.End();
        }

        #endregion
    }
}
