using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The pause menu's three answers, opened from a stage with Escape. Time passes through the
    /// screen manager here, so the stage is updated only when the manager lets it.
    /// </summary>
    public class PauseTests : GameTest
    {
        public PauseTests(GameFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// A stage with the king in mid-air and the pause menu opened over it.
        /// </summary>
        private GameScreen Pause(out Stage stage)
        {
            stage = Start(LevelNameEnum.Level1Part1);
            Pump(40);
            stage.Place(32, 40);
            stage.Screen.HandleInput(Pad.Next(Keys.Escape));
            stage.Screen.HandleInput(Pad.Next());
            GameScreen pause = Top;
            Assert.Equal("PauseMenuScreen", pause.GetType().Name);
            return pause;
        }

        [Fact]
        public void EscapeFreezesTheStageAndResumeGoesOn()
        {
            Play(() =>
            {
                Stage stage;
                GameScreen pause = Pause(out stage);
                // The retry entry shows the stage's code.
                Assert.Contains("KING", Field<string>(Field<System.Collections.IList>(pause, "menuEntries")[1], "text"));

                Pump(60);
                Assert.Equal(new Vector2(32, 40), stage.Player.Position);

                Press(pause, Keys.Enter);
                Pump(60, () => !Showing("PauseMenuScreen"));
                Assert.Same(stage.Screen, Top);
                Pump(30);
                Assert.True(stage.Player.Position.Y > 40, "the stage should run again");
            });
        }

        [Fact]
        public void RetryStageRestartsAtTheStart()
        {
            Play(() =>
            {
                Stage stage;
                GameScreen pause = Pause(out stage);
                stage.Player.Health = 1;

                Press(pause, Keys.Down);
                Press(pause, Keys.Enter);
                Pump(60, () => !Showing("PauseMenuScreen"));

                Assert.Same(stage.Screen, Top);
                Assert.Equal(new Vector2(32, 112), stage.Player.Position);
                Assert.Equal(3, stage.Player.Health);
            });
        }

        [Fact]
        public void QuitAsksAndEnterReturnsToTheTitle()
        {
            Play(() =>
            {
                Stage stage;
                GameScreen pause = Pause(out stage);

                // Escape on the question keeps the pause menu.
                Press(pause, Keys.Down, 2);
                Press(pause, Keys.Enter);
                Assert.Equal("MessageBoxScreen", Top.GetType().Name);
                Press(Top, Keys.Escape);
                Pump(30, () => !Showing("MessageBoxScreen"));
                Assert.Same(pause, Top);

                Press(pause, Keys.Enter);
                Press(Top, Keys.Enter);
                Pump(120, () => Showing("PressStartScreen"));
                Assert.IsType<BackgroundScreen>(Manager.GetScreens()[0]);
                Assert.IsType<PressStartScreen>(Top);
                Assert.False(Showing("GameplayScreen"));

                // Enter there opens the main menu again.
                Press(Top, Keys.Enter);
                Assert.Equal("MainMenuScreen", Top.GetType().Name);
            });
        }
    }
}
