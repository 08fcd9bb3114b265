using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.LevelProcessing;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// One player picks the king or the queen; two players play the king and queen. Picking
    /// starts the mode's first stage.
    /// </summary>
    class CharacterSelectionScreen : MenuScreen
    {
        #region Fields

        int playerCount;
        GameModeType gameModeType;

        #endregion

        #region Initialization

        public CharacterSelectionScreen(int playerCount, GameModeType gameModeType)
            : base("Choose Your Ruler")
        {
            this.playerCount = playerCount;
            this.gameModeType = gameModeType;
            Vector2 position = new Vector2(Global.ScreenWidth / 4 / Global.CameraScale.X, Global.ScreenHeight / 2 / Global.CameraScale.Y);
            if (playerCount == 2)
            {
                MenuEntry bothEntry = new MenuEntry("KING AND QUEEN", position);
                bothEntry.Selected += (sender, e) => startStage(PlayerSelection.KingAndQueen, e.PlayerIndex);
                MenuEntries.Add(bothEntry);
            }
            else
            {
                MenuEntry kingEntry = new MenuEntry("KING", position);
                kingEntry.Selected += (sender, e) => startStage(PlayerSelection.King, e.PlayerIndex);
                MenuEntry queenEntry = new MenuEntry("QUEEN", position + new Vector2(0, 20));
                queenEntry.Selected += (sender, e) => startStage(PlayerSelection.Queen, e.PlayerIndex);
                MenuEntries.Add(kingEntry);
                MenuEntries.Add(queenEntry);
            }
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Boss rush starts in the first boss room; story and speed run in the first stage.
        /// </summary>
        void startStage(PlayerSelection playerSelection, PlayerIndex playerIndex)
        {
            LevelNameEnum stage = gameModeType == GameModeType.BossRushMode ? LevelNameEnum.BossRoom1 : LevelNameEnum.Level1Part1;
            LoadingScreen.Load(ScreenManager, true, playerIndex, new GameplayScreen(playerCount, playerSelection, stage, gameModeType));
        }

        /// <summary>
        /// Going back returns to the title, as quitting from the pause menu does.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new PressStartScreen());
        }

        #endregion
    }
}
