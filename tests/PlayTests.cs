/*
 * Plays stages through the shared game. Start puts a GameplayScreen straight on the stack and
 * wraps it in a Stage. Each Step frame calls the screen's Update and then HandleInput with the
 * held keys, outside the manager's loop. Place moves the player to an exact spot at rest, and the
 * tests then read Position, HitboxWorld, health, timers and tiles. The menu-driven tests press
 * keys on the menus and Pump the manager until a GameplayScreen is on top, then wrap that screen
 * in a new Stage. One frame counts as 16 ms, which turns frame counts into times.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.Gameplay.States;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Playing a stage: modes, character choice, moving, jumping, platforms, death and restart.
    /// Level1Part1: ground top at y 144, start at (32, 112), platforms over the pit at x 272-304,
    /// y 112, pit at x 256-320.
    /// </summary>
    public class PlayTests : GameTest
    {
        public PlayTests(GameFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void KingGivenRightWalksRightAndLands()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // Before any update, the first player stands at the spawn (32, 112) with three
                // hearts.
                Assert.Equal(new Vector2(32, 112), stage.Player.Position);
                Assert.Equal(3, stage.Player.Health);
                // Raising the player to y 60 makes the walk include a fall and a landing on the
                // ground top at 144.
                stage.Place(32, 60);

                stage.Step(60, Keys.Right);

                // Sixty frames are about 0.96 s. The range accepts anything from 50 to 150 pixels
                // walked, not one exact speed.
                Assert.InRange(stage.Player.Position.X, 32 + 50, 32 + 150);
                Assert.Equal(Facing.right, stage.Player.Facing);
                Assert.True(stage.Player.IsOnSomething);
                Assert.Equal(144, stage.Player.HitboxWorld().Bottom);
            });
        }

        [Fact]
        public void HeldJumpRisesHigherThanATap()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // Five idle frames settle the player before the ground height is read.
                stage.Step(5);
                float ground = stage.Player.Position.Y;

                float tapTop = ground;
                // Z is held for one frame, then released for 40. Y grows downward, so the smallest
                // Y seen is the highest point reached.
                stage.Step(1, Keys.Z);
                for (int i = 0; i < 40; i++)
                {
                    stage.Step(1);
                    tapTop = System.Math.Min(tapTop, stage.Player.Position.Y);
                }
                // After 40 frames the tap has landed at ground height again, so the held jump
                // starts from rest.
                Assert.Equal(ground, stage.Player.Position.Y);

                float heldTop = ground;
                for (int i = 0; i < 40; i++)
                {
                    // Z is held on every frame, but Keypad reports it as a new press only on the
                    // first.
                    stage.Step(1, Keys.Z);
                    heldTop = System.Math.Min(heldTop, stage.Player.Position.Y);
                }

                Assert.True(tapTop < ground, "a tap should leave the ground");
                // A held jump clears about three tiles.
                Assert.InRange(ground - heldTop, 40, 80);
                Assert.True(heldTop < tapTop - 24, "held " + heldTop + " tapped " + tapTop);
            });
        }

        [Fact]
        public void PlatformHoldsFromAboveAndLetsThroughFromBelow()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // Dropped from y 40 at x 272, the player must stop with feet on the platform top
                // at 112 instead of falling into the pit below.
                stage.Place(272, 40);
                stage.Step(60);
                Assert.True(stage.Player.IsOnSomething);
                Assert.Equal(112, stage.Player.HitboxWorld().Bottom);

                // From wholly under the platform (y 112-128), rising, the player goes through it.
                stage.Place(272, 120);
                // Negative Y velocity is upward. highest keeps the smallest feet value over the
                // next 20 frames.
                stage.Player.Velocity = new Vector2(0, -300);
                int highest = stage.Player.HitboxWorld().Bottom;
                for (int i = 0; i < 20; i++)
                {
                    stage.Step(1);
                    highest = System.Math.Min(highest, stage.Player.HitboxWorld().Bottom);
                }
                Assert.True(highest < 112, "should rise through the platform, feet reached " + highest);
            });
        }

        [Fact]
        public void StopsAtTheLevelsLeftEdgeAndTheCameraFollows()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // Sixty frames of walking left from x 32 reach the edge. A hitbox left of 0 shows
                // the player is held there, and the camera offset stays 0.
                stage.Step(60, Keys.Left);
                Assert.Equal(0, stage.Player.HitboxWorld().Left);
                Assert.Equal(0, stage.Level.Camera.offSet.X);

                // Placed at x 400 and left idle, the player must pull the camera offset past 200,
                // with the whole hitbox inside the viewport.
                stage.Place(400, 112);
                stage.Step(60);
                Assert.True(stage.Level.Camera.offSet.X > 200, "camera at " + stage.Level.Camera.offSet.X);
                Assert.True(Camera.viewPort.Contains(stage.Player.HitboxWorld()));
            });
        }

        [Fact]
        public void UpClimbsTheVineAndJumpLeavesIt()
        {
            Play(() =>
            {
                // The vine is column 10 (x 160-176), from row 2 down to the ground.
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // x 150 is just left of the vine. Climbing centres the hitbox on the vine column
                // at x 168, which is 160 + 8.
                stage.Place(150, 112);
                stage.Step(5);
                stage.Step(30, Keys.Up);
                Assert.True(stage.Player.Climbing);
                Assert.Equal(168, stage.Player.HitboxWorld().Center.X);
                Assert.InRange(stage.Player.Position.Y, 112 - 40, 112 - 20);

                float height = stage.Player.Position.Y;
                // Ten frames with no keys leave a climbing player hanging still at the same Y.
                stage.Step(10);
                Assert.Equal(height, stage.Player.Position.Y);

                // A jump lets go of the vine on that same frame.
                stage.Step(1, Keys.Z);
                Assert.False(stage.Player.Climbing);
            });
        }

        [Fact]
        public void WaterSplashesAndStillWaterCostsAHeartEveryTwoSeconds()
        {
            Play(() =>
            {
                // Pool at x 416-480: WATER1 on row 9, still WATER2 on row 10, ground under it.
                Stage stage = Start(LevelNameEnum.Level1Part1);
                stage.Step(260);
                stage.Place(424, 100);
                // Row 10 spans y 160 to 176, so feet at 176 are on the ground under the still
                // water.
                Assert.True(stage.StepUntil(() => stage.Player.HitboxWorld().Bottom == 176, 60), "did not sink to the pool's floor");
                // Tile (27, 9) is a WATER1 tile at x 432 to 448, y 144 to 160, which the sinking
                // player passes through.
                Assert.Equal(AnimationName.WaterSplashing, stage.Level.getTile(27, 9).CurrentAnimation.Name);

                int frames = 0;
                // This loop counts frames until the first heart is lost. The cap of 200 makes a
                // missing loss fail the assert instead of looping forever.
                while (stage.Player.Health == 3 && frames < 200)
                {
                    stage.Step(1);
                    frames++;
                }
                Assert.Equal(2, stage.Player.Health);
                // At 16 ms a frame, 1800 to 2100 ms means 113 to 131 frames in the water.
                Assert.InRange(frames * 16, 1800, 2100);

                // Out of the water, on dry ground, the count stops: no heart goes once the four
                // seconds' invincibility from the last one are over.
                stage.Place(40, 112);
                // 520 frames are 8320 ms, well past the invincibility and a two-second interval
                // after it.
                stage.Step(520);
                Assert.Equal(2, stage.Player.Health);
            });
        }

        [Fact]
        public void TheCurrentPushesThePlayerToTheWall()
        {
            Play(() =>
            {
                // FLOWING_RIGHT1 on row 8, columns 31-34, against a wall at column 35.
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // The wall at column 35 starts at x 560 (35 × 16), so a hitbox right edge of 560
                // means the player is touching it.
                stage.Place(488, 112);
                Assert.True(stage.StepUntil(() => stage.Player.HitboxWorld().Right == 560, 300), "not pushed to the wall");
                // Thirty more frames check the player stays against the wall and is not pushed
                // into it.
                stage.Step(30);
                Assert.Equal(560, stage.Player.HitboxWorld().Right);
            });
        }

        [Fact]
        public void FallingIntoThePitKillsAndTheStageRestartsWithThreeHearts()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                stage.Place(248, 100);
                // Dropped beside the pit's left edge at x 256, the player gets up to 120 frames to
                // fall in and reach zero health.
                Assert.True(stage.StepUntil(() => stage.Player.Health == 0, 120), "fell without dying");

                // The timer's maximum in ms is turned into frames with integer division by 16. Ten
                // frames fewer stays short of the restart; for example, 3200 ms gives 200 − 10 =
                // 190 frames.
                ushort reset = stage.Player.Timers[(int)TimerNameType.RESET_TIMER].MaxMilliseconds;
                stage.Step(reset / 16 - 10);
                Assert.Equal(0, stage.Player.Health);
                // Twenty more frames cross the reset. Health, position and level are then checked
                // against a fresh start.
                stage.Step(20);

                Assert.Equal(3, stage.Player.Health);
                Assert.Equal(new Vector2(32, 112), stage.Player.Position);
                Assert.Equal(LevelNameEnum.Level1Part1, stage.Level.Name);
            });
        }

        [Fact]
        public void ChoosingQueenPlaysTheQueen()
        {
            Play(() =>
            {
                // Create passes 1 and StoryMode to the screen's constructor. One Down moves the
                // choice from the king to the queen.
                GameScreen choice = Add(Create("CharacterSelectionScreen", 1, GameModeType.StoryMode));
                Press(choice, Keys.Down);
                Press(choice, Keys.Enter);
                Pump(120, () => Showing("GameplayScreen"));

                // The screen the game built is wrapped in a new Stage, so its level and player are
                // read from that screen.
                Stage stage = new Stage(Assert.IsType<GameplayScreen>(Top), Pad);
                Assert.True(stage.Player.isQueen);
                Assert.Equal("QueenStanding", stage.Player.CurrentAnimation.Name);
                Assert.Equal(LevelNameEnum.Level1Part1, stage.Level.Name);

                // Her taller hitbox starts on the ground, not in it, and she walks off.
                stage.Step(5);
                Assert.Equal(144, stage.Player.HitboxWorld().Bottom);
                float x = stage.Player.Position.X;
                // Thirty-six frames of walking right must cover at least 25 pixels, with the feet
                // still at 144.
                stage.Step(36, Keys.Right);
                Assert.True(stage.Player.Position.X - x >= 25, "walked " + (stage.Player.Position.X - x));
                Assert.Equal(144, stage.Player.HitboxWorld().Bottom);
            });
        }

        [Fact]
        public void BossRushFromTheMenuStartsInBossRoom1WithTheBoss()
        {
            Play(() =>
            {
                GameScreen menu = Add(Create("MainMenuScreen"));
                // One Down selects the menu's second entry. The checks below expect it to lead to
                // BossRoom1 with the king.
                Press(menu, Keys.Down);
                Press(menu, Keys.Enter);
                // The wait lasts until the character screen is both present and active, so Enter
                // is not sent during its transition.
                Pump(120, () => Showing("CharacterSelectionScreen") && Top.IsActive);
                // Enter with no move keeps the first choice, which the later isQueen check shows
                // is the king.
                Press(Top, Keys.Enter);
                Pump(120, () => Showing("GameplayScreen"));

                Stage stage = new Stage(Assert.IsType<GameplayScreen>(Top), Pad);
                Assert.False(stage.Player.isQueen);
                Assert.Equal(LevelNameEnum.BossRoom1, stage.Level.Name);
                // boss1 is a private field of Level, read through Field's reflection lookup.
                Boss1 boss = Field<Boss1>(stage.Level, "boss1");
                Assert.NotNull(boss);
                Assert.True(boss.Active && boss.Visible);
            });
        }

        [Fact]
        public void SpeedRunCountsDownAndRestartsTheStageAtZero()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1, PlayerSelection.King, GameModeType.SpeedRunMode);
                stage.Step(1);
                // full holds the milliseconds left after the first frame has already passed.
                int full = stage.Level.RemainingTimeAsInt;
                Assert.Equal("2:59", stage.Level.RemainingTime);

                stage.Step(125);
                // 125 frames × 16 ms take off 2000 ms, so the display drops two seconds to 2:57.
                Assert.Equal(full - 125 * 16, stage.Level.RemainingTimeAsInt);
                Assert.Equal("2:57", stage.Level.RemainingTime);

                // At zero the stage starts again with the full time.
                stage.Step(30, Keys.Right);
                // Leaving 16 ms makes the next single frame reach zero.
                stage.Level.RemainingTimeAsInt = 16;
                stage.Step(1);
                Assert.Equal(new Vector2(32, 112), stage.Player.Position);
                // full was read one frame in, so the restarted clock is full + 16, the time it
                // began with.
                Assert.Equal(full + 16, stage.Level.RemainingTimeAsInt);
            });
        }
    }
}
