/*
 * Checks stage passwords and maps. Every stage except Failure must have a four-letter uppercase
 * code that maps back to it, and its map file must load so that the player lands on something
 * inside the map with health 3. Unknown or incomplete codes must give Failure. The password screen
 * is driven through its menu with key presses: a wrong code must stay on screen with an error, and
 * KING must open gameplay at Level1Part1. Game work runs inside Play and reaches screens through
 * base class helpers such as Press, Field and Pump.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Stage codes, maps and the password screen.
    /// </summary>
    public class StageTests : GameTest
    {
        public StageTests(GameFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Gives the stage theory every enum value except Failure, which is the result for a bad
        /// code and not a stage.
        /// </summary>
        public static TheoryData<LevelNameEnum> Stages()
        {
            TheoryData<LevelNameEnum> data = new TheoryData<LevelNameEnum>();
            foreach (LevelNameEnum name in Enum.GetValues(typeof(LevelNameEnum)))
            {
                if (name != LevelNameEnum.Failure)
                {
                    data.Add(name);
                }
            }
            return data;
        }

        [Theory]
        [MemberData(nameof(Stages))]
        public void EachStageHasAUniqueCodeAndAMapThatLoadsAndRuns(LevelNameEnum name)
        {
            string code = LevelTransitionManager.getCode(name);
            Assert.Matches("^[A-Z]{4}$", code);
            // Since each code maps back to its own stage, no two stages can share a code.
            Assert.Equal(name, LevelTransitionManager.getStageName(code));

            Play(() =>
            {
                Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Content", "Maps", name + ".tmx")));
                // The game starts in Level1Part1 and then warps to the stage under test, so the
                // checks below see the warped level.
                Stage stage = Start(LevelNameEnum.Level1Part1);
                stage.Level.setStage(new WarpLocation(name, Vector2.Zero));
                stage.Step(30);

                Assert.Equal(name, stage.Level.Name);
                // Global.canGrab must take the per-stage setting once the warp has run.
                Assert.Equal(LevelTransitionManager.getCanGrab(name), Global.canGrab);
                // The start tile put the player inside the map, standing on something.
                Rectangle box = stage.Player.HitboxWorld();
                Assert.InRange(box.Center.X, 0, stage.Level.Width * 16);
                Assert.InRange(box.Bottom, 0, stage.Level.Height * 16);
                Assert.True(stage.Player.IsOnSomething, "player should land at the start of " + name);
                Assert.Equal(3, stage.Player.Health);
            });
        }

        [Theory]
        [InlineData("AB--")]
        [InlineData("----")]
        [InlineData("ZZZZ")]
        [InlineData("king")]
        public void UnknownOrIncompleteCodesGiveFailure(string code)
        {
            Assert.Equal(LevelNameEnum.Failure, LevelTransitionManager.getStageName(code));
        }

        [Fact]
        public void PasswordScreenKeepsAWrongCodeAndLoadsARightOne()
        {
            Play(() =>
            {
                GameScreen password = Add(Create("PasswordScreen", PlayerSelection.King));
                // In the menu, positions 0 to 25 are the letters A to Z, and BACKSPACE and ENTER
                // follow at 26 and 27.
                const int backspace = 26, enter = 27;
                int selected = 0;
                // Moves the cursor from the tracked position to entry and then confirms it. For
                // example, going from BACKSPACE (26) to K (10) presses Up 16 times and then Enter.
                Action<int> choose = entry =>
                {
                    Press(password, entry >= selected ? Keys.Down : Keys.Up, Math.Abs(entry - selected));
                    selected = entry;
                    Press(password, Keys.Enter);
                };

                // "A" four times is no stage.
                for (int i = 0; i < 4; i++)
                {
                    choose(0);
                }
                choose(enter);
                Assert.Equal("PASSWORD FAILED.", Field<string>(password, "message"));
                Assert.Equal("AAAA", Field<string>(password, "password"));
                // A failed code leaves the password screen on top.
                Assert.Same(password, Top);

                // BACKSPACE clears from the right; the letters of KING then fill from the left.
                for (int i = 0; i < 4; i++)
                {
                    choose(backspace);
                }
                Assert.Equal("----", Field<string>(password, "password"));
                foreach (char letter in "KING")
                {
                    choose(letter - 'A');
                }
                Assert.Equal("KING", Field<string>(password, "password"));
                choose(enter);

                // Runs the game until GameplayScreen is showing, with 120 passed to Pump as its
                // bound.
                Pump(120, () => Showing("GameplayScreen"));
                GameplayScreen game = Assert.IsType<GameplayScreen>(Top);
                // KING is the code of Level1Part1, so the new gameplay screen holds that level.
                Assert.Equal(LevelNameEnum.Level1Part1, Field<Level>(game, "level").Name);
            });
        }
    }
}
