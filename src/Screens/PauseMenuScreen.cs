using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Gameplay.Effects;
using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.Screens
{
    class PauseMenuScreen : MenuScreen
    {
        #region Initialization

        Level level;
        /// <summary>
        /// Constructor for the Pause Menu.
        /// Adds in the values for the menu entries, and hooks the selection function to them.
        /// </summary>
        public PauseMenuScreen(Level level)
            : base("Paused")
        {
            this.level = level;
            // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new MenuEntry("Resume Game", new Vector2(Global.ScreenWidth / 4 / Global.CameraScale.X, Global.ScreenHeight / 2 / Global.CameraScale.Y));
            // Shows the code for the current stage name beside the retry option.
            MenuEntry retryStageMenuEntry = new MenuEntry(("Retry Stage \n  Password:" + LevelTransitionManager.getCode(level.Name)), new Vector2(Global.ScreenWidth / 4 / Global.CameraScale.X, Global.ScreenHeight / 2 / Global.CameraScale.Y + 20));
            MenuEntry quitGameMenuEntry = new MenuEntry(("Quit Game"), new Vector2(Global.ScreenWidth / 4 / Global.CameraScale.X, Global.ScreenHeight / 2 / Global.CameraScale.Y + 55));
       
            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += OnCancel;
            retryStageMenuEntry.Selected += retryStageMenuEntry_Selected;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(retryStageMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);

            SetMenuEntryText();
        }

        void retryStageMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            // Restarts the current stage at position zero, then closes the pause menu to return to
            // play.
            level.setStage(new WarpLocation(level.Name, Vector2.Zero));
            // PlayerIndex.One is passed no matter which player made the selection.
            OnCancel(PlayerIndex.One);
        }

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        void SetMenuEntryText()
        {
        }

        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            const string message = "Are you sure you want \n\nto quit this game?\n\n";
            
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(message);

            // Only acceptance is handled; dismissing the box leaves the pause menu open.
            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;
            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }

        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new PressStartScreen());
        }

        #endregion
    }
}
