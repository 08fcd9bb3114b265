/*
 * xUnit tests that run a stage frame by frame through the GameTest helpers inside Play. Start
 * loads a stage, Place moves the king, Step advances frames while holding keys, and StepUntil
 * steps until a condition holds or a frame cap runs out. They cover hits from MOBYMs, lifting,
 * throwing, catching and riding enemies, gravity flipping, dialogue, coins, hearts, and door and
 * edge exits. WaitForStage checks that a warp blacks out first and then loads the target stage
 * with the king at full health.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Enemies, people, coins, hearts, doors and exits, through Player and Level as the
    /// GameplayScreen joins them. Level1Part1: STEPH at x 80, door zones at x 112-144, ledge
    /// (y 64) with coins at x 192 and 224 and a heart at 208, MOBYM pen between walls at x 576
    /// and 640, exit zones in the last column (x 752).
    /// </summary>
    public class EventTests : GameTest
    {
        /// <summary>
        /// The shared fixture is handed to GameTest, which the helpers use.
        /// </summary>
        public EventTests(GameFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void WalkingIntoAMobymCostsAHeartAndFlashes()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // A new game starts with the king flashing, invincible for a while.
                TimerCustom invincible = stage.Player.Timers[(int)TimerNameType.HIT_INVINCIBLE_TIMER];
                // StepUntil returns false if the condition is still unmet after 300 frames.
                // Waiting out the starting invincibility lets the hit below count.
                Assert.True(stage.StepUntil(() => invincible.Done, 300));
                Event moby = stage.First(EntityType.MOBYM);
                // Placed 14 px right of the MOBYM on the floor row, then walks left into it for 30
                // frames.
                stage.Place(moby.Position.X + 14, 112);
                stage.Step(30, Keys.Left);

                // Health drops from 3 to 2 and the invincibility timer runs again. Visible changes
                // from one frame to the next, which is the flashing.
                Assert.Equal(2, stage.Player.Health);
                Assert.False(invincible.Done);
                bool shown = stage.Player.Visible;
                stage.Step(1);
                Assert.NotEqual(shown, stage.Player.Visible);
            });
        }

        [Fact]
        public void MobymWalkingIntoAKingAgainstAWallHurtsButCannotPushHimIntoIt()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                TimerCustom invincible = stage.Player.Timers[(int)TimerNameType.HIT_INVINCIBLE_TIMER];
                Assert.True(stage.StepUntil(() => invincible.Done, 300));
                // Just right of the pen's left wall (x 560-576); the MOBYM turns at the right one.
                stage.Place(568, 112);
                // The king stands still and the MOBYM walks back to him; the test fails if it
                // takes more than 240 frames.
                Assert.True(stage.StepUntil(() => stage.Player.Health < 3, 240), "never reached");
                stage.Step(60);

                Assert.Equal(2, stage.Player.Health);
                // Left 576 is the right edge of the wall, and bottom 144 is the floor, so the hit
                // pushed the king neither into the wall nor off the ground.
                Assert.Equal(576, stage.Player.HitboxWorld().Left);
                Assert.Equal(144, stage.Player.HitboxWorld().Bottom);
            });
        }

        [Fact]
        public void EnemyIsLiftedThrownReboundsAtAWallAndIsCaught()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // Standing on the ledge where StandOn finds a WOOD_MOBYM to stand on.
                stage.Place(192, 112);
                Event wood = stage.StandOn(EntityType.WOOD_MOBYM);

                // C while standing on it lifts it overhead after the pickup pose.
                stage.Step(1, Keys.C);
                Assert.True(stage.StepUntil(() => stage.Player.carryingEnemy == wood, 60), "not lifted");
                Assert.Equal(PickupGrabState.PickedUp, wood.pickupGrabState);
                stage.Step(10);
                // The enemy's hitbox top sits 2 px above the king's once the lift settles.
                Assert.Equal(stage.Player.HitboxWorld().Top, wood.HitboxWorld().Top + 2);

                // Facing left, X throws it toward the level's left edge, where it turns back.
                stage.Step(1, Keys.Left);
                // One frame of Left turns the king to face left, and an empty frame follows before
                // X.
                stage.Step(1);
                stage.Step(1, Keys.X);
                Assert.Null(stage.Player.carryingEnemy);
                Assert.Equal(PickupGrabState.Thrown, wood.pickupGrabState);
                Assert.True(wood.Velocity.X < 0);
                Assert.True(stage.StepUntil(() => wood.pickupGrabState == PickupGrabState.Rebounding, 60), "no rebound");
                // A throw to the left rebounds facing right.
                Assert.Equal(Facing.right, wood.Facing);

                // It comes back over the king's head; a short hop meets it and catches it.
                stage.StepUntil(() => stage.Player.HitboxWorld().Left - wood.HitboxWorld().Right < 24, 60);
                stage.Step(3, Keys.Z);
                Assert.True(stage.StepUntil(() => stage.Player.carryingEnemy == wood, 40), "not caught");
                Assert.Equal(PickupGrabState.PickedUp, wood.pickupGrabState);
            });
        }

        [Fact]
        public void ReboundingEnemyDropsAtTheNextWall()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // Between the one-tile pen walls at x 560-576 and 640-656, flying left.
                Event wood = stage.First(EntityType.WOOD_MOBYM);
                // Put straight into the thrown state, flying left from x 600 between the pen
                // walls, with no real throw.
                wood.notifyThrown(stage.Player);
                wood.Facing = Facing.left;
                wood.Position = new Vector2(600, 120);
                wood.DesiredPosition = wood.Position;

                Assert.True(stage.StepUntil(() => wood.pickupGrabState == PickupGrabState.Rebounding, 20), "no rebound");
                // The rebound starts against the left wall's right edge (576), and the drop comes
                // at the right wall's left edge (640). It then lands on the floor (bottom 144)
                // with its rotation back at 0.
                Assert.Equal(576, wood.HitboxWorld().Left);
                Assert.True(stage.StepUntil(() => wood.pickupGrabState == PickupGrabState.NotGrabbedPickedUpThrownRebouding, 30), "no drop");
                Assert.Equal(640, wood.HitboxWorld().Right);
                stage.Step(30);
                Assert.Equal(144, wood.HitboxWorld().Bottom);
                Assert.Equal(0f, wood.Rotation);
            });
        }

        /// <summary>
        /// The boss room lets a second C turn carrying into riding; Level1Part1 does not, so that
        /// case stops after checking the enemy is still carried.
        /// </summary>
        [Theory]
        [InlineData(LevelNameEnum.Level1BottomBossRoom, true)]
        [InlineData(LevelNameEnum.Level1Part1, false)]
        public void CWhileCarryingRidesOnlyWhereTheStageAllowsAndXGetsOff(LevelNameEnum name, bool canRide)
        {
            Play(() =>
            {
                Stage stage = Start(name);
                Event moby = stage.StandOn(EntityType.MOBYM);
                stage.Step(1, Keys.C);
                Assert.True(stage.StepUntil(() => stage.Player.carryingEnemy == moby, 60), "not lifted");
                stage.Step(30);

                stage.Step(1, Keys.C);
                stage.Step(1);
                if (!canRide)
                {
                    Assert.Same(moby, stage.Player.carryingEnemy);
                    return;
                }
                Assert.Same(moby, stage.Player.grabbingEnemy);
                Assert.Equal(PickupGrabState.Grabbed, moby.pickupGrabState);
                stage.Step(30, Keys.Right);
                Assert.Same(moby, stage.Player.grabbingEnemy);

                stage.Step(1, Keys.X);
                Assert.Null(stage.Player.grabbingEnemy);
                // X gets off and leaves the enemy in the NotGrabbedPickedUpThrownRebouding state.
                Assert.Equal(PickupGrabState.NotGrabbedPickedUpThrownRebouding, moby.pickupGrabState);
            });
        }

        [Fact]
        public void CarryingTheGravityFlipperTurnsGravityOver()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                Event flipper = stage.StandOn(EntityType.GRAVITY_FLIPPER);
                stage.Step(1, Keys.C);
                Assert.True(stage.StepUntil(() => stage.Player.carryingEnemy == flipper, 60), "not lifted");
                stage.Step(60);

                // Acceleration Y turns negative, so the king falls upward until he stands against
                // the underside of tile row 0, with his top at 16.
                Assert.True(stage.Player.Acceleration.Y < 0);
                // Up against the solid ceiling (row 0), standing on it.
                Assert.Equal(16, stage.Player.HitboxWorld().Top);
                Assert.True(stage.Player.IsOnSomething);
            });
        }

        [Fact]
        public void UpAtStephOpensTheDialogueAndXPagesAndClosesIt()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                Event steph = stage.First(EntityType.STEPH);
                // Placed 8 px left of STEPH and given 5 frames to settle before Up.
                stage.Place(steph.Position.X - 8, 112);
                stage.Step(5);
                stage.Step(1, Keys.Up);
                Assert.True(stage.Player.Talking);
                Assert.Same(steph, stage.Player.TalkingTo);

                // Held X types fast; a new press on a page fully shown turns it.
                int presses = 0;
                // Each round holds X for 150 frames, then releases it for one frame so the next
                // round is a new press. The 20-round cap stops the loop if the dialogue never
                // closes.
                while (stage.Player.Talking && presses < 20)
                {
                    stage.Step(150, Keys.X);
                    stage.Step(1);
                    presses++;
                }
                Assert.False(stage.Player.Talking);
                Assert.True(presses > 2, "the long dialogue should take several pages, took " + presses);
                stage.Step(20, Keys.Right);
                Assert.True(stage.Player.Position.X > steph.Position.X, "the king walks on once it closes");
            });
        }

        [Fact]
        public void ACoinRaisesTheCountToOne()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // The coin on the ledge at x 192. The king drops in at (160, 32) and walks right
                // into it.
                Event coin = stage.Level.Events.First(e => e != null && e.Type == EntityType.COIN && e.Position.X == 192);
                stage.Place(160, 32);
                stage.Step(20, Keys.Right);

                // The count text reads "x1", and the collected coin is gone from the event list.
                Assert.Equal("x1", stage.Level.coinAmount);
                Assert.DoesNotContain(stage.Level.Events, e => ReferenceEquals(e, coin));
            });
        }

        [Fact]
        public void TheHeartRefillsALostHeart()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                Event heart = stage.First(EntityType.HEART);
                // Set one heart short so the pickup can be seen bringing it back to 3.
                stage.Player.Health = 2;
                stage.Place(heart.Position.X - 8, 32);
                stage.Step(5);

                Assert.Equal(3, stage.Player.Health);
                Assert.DoesNotContain(stage.Level.Events, e => ReferenceEquals(e, heart));
            });
        }

        [Fact]
        public void UpAtTheDoorGoesToTheTower()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // Walks right from x 96 into the door zones at x 112-144, waits two frames, then
                // presses Up.
                stage.Place(96, 112);
                stage.Step(20, Keys.Right);
                stage.Step(2);
                stage.Step(1, Keys.Up);
                Assert.True(stage.Player.SwitchingStage);

                WaitForStage(stage, LevelNameEnum.Level1TowerTopSecret);
                // The king comes through drawn and animating.
                stage.Step(1);
                Assert.NotEqual(Rectangle.Empty, stage.Player.SourceRectangle);
                // After the warp the king has a real source rectangle, and every frame of his
                // animation has a positive duration.
                Assert.True(stage.Player.CurrentAnimation.FrameList.TrueForAll(f => f.Timer.MaxMilliseconds > 0));
            });
        }

        [Fact]
        public void WalkingOutOfTheRightEdgeGoesToTheBossRoom()
        {
            Play(() =>
            {
                Stage stage = Start(LevelNameEnum.Level1Part1);
                // Walks right from x 736 into the exit zones of the last column, with at most 60
                // frames to start the switch.
                stage.Place(736, 112);
                Assert.True(stage.StepUntil(() => stage.Player.SwitchingStage, 60, Keys.Right), "no exit");

                WaitForStage(stage, LevelNameEnum.Level1BottomBossRoom);
            });
        }

        /// <summary>
        /// The tiles black out while SWITCHING_STAGE_TIMER runs; then the target stage loads.
        /// </summary>
        private static void WaitForStage(Stage stage, LevelNameEnum target)
        {
            // The switch timer's length in 16 ms frames, plus 5 spare: a 1000 ms timer gives 62 +
            // 5 = 67 frames.
            int frames = stage.Player.Timers[(int)TimerNameType.SWITCHING_STAGE_TIMER].MaxMilliseconds / 16 + 5;
            stage.Step(10);
            // Ten frames in, the tiles are still blacked out and the old stage is still loaded.
            Assert.NotEqual(target, stage.Level.Name);
            Assert.True(stage.StepUntil(() => stage.Level.Name == target, frames), "stage did not change");
            Assert.False(stage.Player.SwitchingStage);
            // The king arrives at full health.
            Assert.Equal(3, stage.Player.Health);
        }
    }
}
