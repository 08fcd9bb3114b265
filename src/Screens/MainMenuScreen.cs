using System;


using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework.Content;



using CurseOfTheCrescentIsleDX.Common;

using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

using CurseOfTheCrescentIsleDX.LevelProcessing;


namespace CurseOfTheCrescentIsleDX.Screens

{
    /// <summary>

    /// The main menu screen is the first thing displayed when the game starts up.

    /// </summary>

    class MainMenuScreen : MenuScreen

    {

        // Single player submenu

        MenuEntry levelSelectMenuEntry;



        /// <summary>
        /// A mode handler sets this. The next Update starts the load, and until then HandleInput
        /// ignores input.
        /// </summary>
        bool startGame = false;

        /// <summary>
        /// Stored so Update can pass its PlayerIndex to the loading screen as the controlling
        /// player.
        /// </summary>
        PlayerIndexEventArgs e;

        /// <summary>
        /// 1 for single player, boss rush and speed run; 2 for multi player.
        /// </summary>
        int playerCount;

        /// <summary>
        /// -1 means no stage was picked. Story mode then goes through character selection instead
        /// of straight into a stage.
        /// </summary>
        public int selectedStageNameIndex = -1;



        /// <summary>
        /// Static, so all instances share it; every constructor rebuilds it from mapDictionary.
        /// </summary>
        static LevelNameEnum[] StageNames;



        GameModeType gameModeType = GameModeType.StoryMode;



        #region Initialization



        /// <summary>

        /// Constructor fills in the menu contents.

        /// </summary>

        public MainMenuScreen()

            : base("")

        {



            // Create our menu entries.

            var singlePlayerMenuEntry = new MenuEntry("SINGLE PLAYER", new Vector2(100, 20));
            var multiPlayerMenuEntry = new MenuEntry("MULTI PLAYER", new Vector2(100, 35));

            var bossRushModeEntry = new MenuEntry("BOSS RUSH MODE", new Vector2(100, 50));
            var speedRunModeEntry = new MenuEntry("SPEED RUN MODE", new Vector2(100, 65));
            var optionsMenuEntry = new MenuEntry("OPTIONS", new Vector2(100, 80));
            var controlsMenuEntry = new MenuEntry("CONTROLS", new Vector2(100, 95));
            var creditsMenuEntry = new MenuEntry("CREDITS", new Vector2(100, 110));
            var musicPlayerMenuEntry = new MenuEntry("MUSIC PLAYER", new Vector2(100, 125));
            var passwordMenuEntry = new MenuEntry("PASSWORD", new Vector2(100, 140));

            var exitMenuEntry = new MenuEntry("EXIT", new Vector2(100, 155));



            levelSelectMenuEntry = new MenuEntry("PICK A LEVEL", new Vector2(100, 80));


            // These overwrite the constructor positions, spacing the five listed entries 15 units
            // apart from 40 to 100.
            singlePlayerMenuEntry.Position = new Vector2(100, 40);
            bossRushModeEntry.Position = new Vector2(100, 55);
            speedRunModeEntry.Position = new Vector2(100, 70);
            creditsMenuEntry.Position = new Vector2(100, 85);
            passwordMenuEntry.Position = new Vector2(100, 100);

            // Hook up menu event handlers.

            singlePlayerMenuEntry.Selected += SinglePlayerMenuEntrySelected;
            multiPlayerMenuEntry.Selected += MultiPlayerMenuEntrySelected;


            creditsMenuEntry.Selected += creditsMenuEntry_Selected;
            musicPlayerMenuEntry.Selected += musicPlayerMenuEntry_Selected;

            bossRushModeEntry.Selected += bossRushModeEntry_Selected;
            speedRunModeEntry.Selected += speedRunModeEntry_Selected;

            controlsMenuEntry.Selected += controlsMenuEntry_Selected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            passwordMenuEntry.Selected += passwordMenuEntry_Selected;
            exitMenuEntry.Selected += OnCancel;
            levelSelectMenuEntry.Selected += levelSelectMenuEntry_Selected;


            // Add entries to the menu.
            MenuEntries.Add(singlePlayerMenuEntry);
            // The order of adding sets the selection order and matches the vertical positions
            // above.
            MenuEntries.Add(bossRushModeEntry);
            MenuEntries.Add(speedRunModeEntry);
            MenuEntries.Add(creditsMenuEntry);
            MenuEntries.Add(passwordMenuEntry);

            // Index order follows the enumeration order of mapDictionary; selectedStageNameIndex
            // indexes into this array.
            StageNames = new LevelNameEnum[ScreenManager.mapDictionary.Count];
            int count = 0;
            foreach (var item in ScreenManager.mapDictionary)
            {
                StageNames[count] = item.Key;
                count++;
            }

            // Each new main menu starts with no stage picked and story mode selected.
            selectedStageNameIndex = -1;
            gameModeType = GameModeType.StoryMode;

            ScreenManager.audioManager.StopAllSounds();
        }



        void controlsMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {

        }
        void speedRunModeEntry_Selected(object sender, PlayerIndexEventArgs e)
        {

            // The load is not started here; only the choice is recorded, and Update acts on it.
            startGame = true;

            this.e = e;

            playerCount = 1;

            gameModeType = GameModeType.SpeedRunMode;

        }


        void passwordMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new PasswordScreen(PlayerSelection.King),
                                               e.PlayerIndex);
        }


        void musicPlayerMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {

            // Add the music player menu, passing it the player index so
            // it will only respond to input from that player.
            ScreenManager.AddScreen(new MusicPlayerScreen(),
                                               e.PlayerIndex);

        }


        void levelSelectMenuEntry_Selected(object sender, PlayerIndexEventArgs e)

        {

            selectedStageNameIndex = (selectedStageNameIndex + 1) % (StageNames.Length - 1);



            // The stage shows under its enum name.
            levelSelectMenuEntry.Text = "PICK A LEVEL: " + StageNames[selectedStageNameIndex];

        }

        /// <summary>

        /// Loads graphics content for this screen. This uses the shared ContentManager

        /// provided by the Game class, so the content will remain loaded forever.

        /// Whenever a subsequent MainMenuScreen tries to load this same content,

        /// it will just get back another reference to the already loaded data.

        /// </summary>

        public override void LoadContent()
        {
            base.LoadContent();

            // Make sure we are playing the right music


            ScreenManager.audioManager.StopAllSounds();

            // Sounds are stopped first so the title track does not play on top of music left from
            // an earlier screen.
            ScreenManager.audioManager.PlaySound("1 - Title Screen", 0.5f, 0f, 0f, true, true, 0);
        }





        #endregion



        #region Handle Input



        /// <summary>

        /// Responds to user input, changing the selected entry and accepting

        /// or cancelling the menu.

        /// </summary>

        public override void HandleInput(InputState input)

        {
            // While a game start is pending, input is dropped so a second press cannot pick
            // another mode.
            if (!startGame)
            {

                base.HandleInput(input);

            }

        }



        #endregion

        #region Handle Input


        void bossRushModeEntry_Selected(object sender, PlayerIndexEventArgs e)
        {

            startGame = true;

            this.e = e;

            playerCount = 1;

            gameModeType = GameModeType.BossRushMode;

        }
        /// <summary>

        /// Event handler for when the Play Game menu entry is selected.

        /// </summary>

        void SinglePlayerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {

            startGame = true;

            this.e = e;

            playerCount = 1;

            gameModeType = GameModeType.StoryMode;

        }





        /// <summary>

        /// Event handler for when the multi player menu entry is selected.

        /// </summary>

        void MultiPlayerMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {

            startGame = true;

            this.e = e;

            playerCount = 2;

            gameModeType = GameModeType.StoryMode;
        }



        void creditsMenuEntry_Selected(object sender, PlayerIndexEventArgs e)

        {

            ScreenManager.AddScreen(new CreditsScreen(),e.PlayerIndex);

        }


        /// <summary>

        /// Event handler for when the Options menu entry is selected.

        /// </summary>

        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)

        {

            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);

        }



        #endregion



        #region Handle Input


        /// <summary>
        /// Empty, so a minus press has no effect on this menu.
        /// </summary>
        protected override void OnMinus(int entryIndex, PlayerIndex playerIndex)
        {
        }



        /// <summary>

        /// When the user cancels the main menu, ask if

        /// they want to exit the sample.

        /// </summary>

        protected override void OnCancel(PlayerIndex playerIndex)

        {

            const string message = "Are you sure you want to exit this game?";



            // The popup is added on top of this menu, and the menu stays underneath it.
            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);





            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;


            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);

        }




        /// <summary>

        /// Event handler for when the user selects ok on the "are you sure

        /// you want to exit" message box.

        /// </summary>

        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }



        #endregion



        #region Update and Draw



        /// <summary>

        /// Updates the menu.

        /// </summary>

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)

        {

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);



            if (startGame)
            {

                // Silences the title music before the old screens close.
                ScreenManager.audioManager.StopAllSounds();

                // Story mode with no stage, boss rush and speed run all go to character selection
                // with their mode. Only story mode with a stage picked goes straight to gameplay.
                if (selectedStageNameIndex == -1 && gameModeType == GameModeType.StoryMode)
                {
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new CharacterSelectionScreen(playerCount, gameModeType));

                }
                else if (gameModeType == GameModeType.BossRushMode)
                {
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new CharacterSelectionScreen(playerCount, gameModeType));
                }
                else if (gameModeType == GameModeType.SpeedRunMode)
                {
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex, new CharacterSelectionScreen(playerCount, gameModeType));
                }
                else
                {
                    // Reached only after a stage was picked, so selectedStageNameIndex is not -1
                    // here.
                    LoadingScreen.Load(ScreenManager, true, e.PlayerIndex,
                    new GameplayScreen(playerCount, StageNames[selectedStageNameIndex]));
                }


                // Cleared so Load runs only once for this selection.
                startGame = false;
            }

        }





        /// <summary>

        /// Draws the menu.

        /// </summary>

        public override void Draw(GameTime gameTime)

        {

            // change the screen scaling


            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            Matrix matrix = Matrix.Identity
                * Matrix.CreateTranslation(0, 0, 0)
                * Matrix.CreateRotationZ(0)
                * Matrix.CreateTranslation(0, 0, 0)
                * Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));


            base.Draw(gameTime);



        }


        #endregion
    }



}
