/*
 * Drives a player character in a tile platformer built on XNA. HandleInput turns controller and
 * keyboard state into movement, jumps, climbing, dialogue and the pickup, carry, grab and throw of
 * enemy events. Update advances timers, picks the King or Queen animation, keeps held enemies
 * attached and applies environmental forces. The hitTop, hitBottom, hitLeft and hitRight overrides
 * decide damage, catches and landings on contact. Three fields, standOnEnemy, carryingEnemy and
 * grabbingEnemy, record the player's relation to an event and also reshape the hitbox, while many
 * phases are tracked as entries in the Timers array rather than as flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Physics;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Gameplay.Effects;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    /// <summary>
    /// Player adds input, holding and dialogue to PhysicsEntity. It changes velocity, acceleration,
    /// drag, position and hitbox, and defers the rest of movement to base.Update and the base hit
    /// methods. SoftReset is its Resettable implementation.
    /// </summary>
    public class Player : PhysicsEntity, Resettable
    {
        #region Constants

        /// <summary>
        /// Animation names for the King. Each has a Queen twin below, and every animation switch in
        /// this class picks one of the pair by isQueen.
        /// </summary>
        private const string KING_STANDING = "KingStanding";
        private const string KING_STANDING_CARRYING = "KingStandingCarrying";
        private const string KING_WALK = "KingWalk";
        private const string KING_RUN = "KingRun";
        private const string KING_JUMP = "KingJump";
        private const string KING_FALL = "KingFall";
        private const string KING_CARRY = "KingCarry";
        private const string KING_CARRY_JUMP = "KingCarryJump";
        private const string KING_CARRY_FALL = "KingCarryFall";
        private const string KING_RIDE = "KingRide";
        private const string KING_RIDE_JUMP = "KingRideJump";
        private const string KING_GRAB_FALL = "KingGrabFall";
        private const string KING_CLIMB1 = "KingClimb1";
        private const string KING_CLIMB2 = "KingClimb2";
        private const string KING_PICKUP = "KingPickup";

        /// <summary>
        /// Queen animations, used instead of the King set whenever isQueen is true.
        /// </summary>
        private const string QUEEN_STANDING = "QueenStanding";
        private const string QUEEN_STANDING_CARRYING = "QueenStandingCarrying";
        private const string QUEEN_WALK = "QueenWalk";
        private const string QUEEN_RUN = "QueenRun";
        private const string QUEEN_JUMP = "QueenJump";
        private const string QUEEN_FALL = "QueenFall";
        private const string QUEEN_CARRY = "QueenCarry";
        private const string QUEEN_CARRY_JUMP = "QueenCarryJump";
        private const string QUEEN_CARRY_FALL = "QueenCarryFall";
        private const string QUEEN_RIDE = "QueenRide";
        private const string QUEEN_RIDE_JUMP = "QueenRideJump";
        private const string QUEEN_GRAB_FALL = "QueenGrabFall";
        private const string QUEEN_CLIMB1 = "QueenClimb1";
        private const string QUEEN_CLIMB2 = "QueenClimb2";
        private const string QUEEN_PICKUP = "QueenPickup";

        #endregion

        #region Fields

        /// <summary>
        /// Velocity added on each HandleInput call while a direction is held. ProcessType seeds it
        /// from Global.walkSpeed, and running eases it toward Global.runSpeed.
        /// </summary>
        int walkSpeed;
        /// <summary>
        /// Impulse applied to velocity.Y on each jump or bounce step. Its sign is flipped when
        /// acceleration.Y is negative, so a jump under inverted gravity pushes downward.
        /// </summary>
        int jumpSpeed;
        /// <summary>
        /// True while a left or right input is held. The animation choice in Update reads it to
        /// tell walking apart from sliding to a stop.
        /// </summary>
        bool moving;
        int playerIndex;
        bool talking = false;
        /// <summary>
        /// Set on landing (hitBottom, or hitTop under inverted gravity) and while standing on an
        /// enemy. It is cleared once the jump input is released, so a jump cannot be restarted in
        /// mid-air.
        /// </summary>
        bool canJump = false;
        /// <summary>
        /// The three public event slots describe the player's relation to an enemy. standOnEnemy is
        /// under the feet, carryingEnemy is held above the head, and grabbingEnemy is ridden below
        /// the body. Every assignment in this class that sets carryingEnemy or grabbingEnemy also
        /// clears the other.
        /// </summary>
        public Event standOnEnemy;
        public Event carryingEnemy;
        public Event grabbingEnemy;
        Event talkingTo;
        WarpLocation lastKnownPosition;
        /// <summary>
        /// Tile coordinate seen at the previous HandleInput. A change sets canWarp.
        /// </summary>
        Vector2 lastTilePosition;
        /// <summary>
        /// Set when the player has reached a different tile since the last input. It is cleared on
        /// activation and reset, and within this class is read only through the CanWarp property.
        /// </summary>
        bool canWarp = false;
        bool isRunning = false;
        bool runningFullSpeed = false;
        /// <summary>
        /// Health points shown as hearts. AddHealth caps gains at 3, falling out of the level sets
        /// it to 0, and Draw shows one heart per point.
        /// </summary>
        int health;
        /// <summary>
        /// Warp destination currently available to the player. Update clears it at the start of
        /// every non-switching frame, so it only counts if it is set again before the HandleInput
        /// or end-tile collision that reads it. tempWarpAvailable keeps a copy for the stage
        /// switch, which outlasts that clearing.
        /// </summary>
        WarpLocation warpAvailable;
        WarpLocation tempWarpAvailable;
        AnimatedSprite dialogueBox;
        AnimatedSprite heart;
        SpriteFont font;
        /// <summary>
        /// dialogueIndex picks the current page of dialogueArray. letterPosition counts how many
        /// letters of that page have been revealed. Update advances letterPosition and HandleInput
        /// turns pages.
        /// </summary>
        int dialogueIndex;
        List<string> dialogueArray;
        int letterPosition;
        bool climbing = false;
        /// <summary>
        /// Set from the tile last landed on. When true, releasing the direction inputs no longer
        /// halves velocity.X, so the player keeps sliding.
        /// </summary>
        bool onIce = false;
        /// <summary>
        /// True from a warp or end-tile trigger until the stage switch completes. While set, Update
        /// only runs the transition, and ProcessDamage and LoseHealth take no health.
        /// </summary>
        bool switchingStage = false;
        public bool isQueen;
        ControllerBinding controllerBinding;
        /// <summary>
        /// Which characters the game was started with. HandleInput rewrites dialogue pronouns from
        /// it.
        /// </summary>
        PlayerSelection playerSelection;
        bool tookDamage = false;
        #endregion

        #region Properties

        public bool Talking { get { return talking; } set { talking = value; } }
        public Event TalkingTo { get { return talkingTo; } set { talkingTo = value; } }
        public WarpLocation LastKnownPosition { get { return lastKnownPosition; } set { lastKnownPosition = value; } }
        public Vector2 LastTilePosition { get { return lastTilePosition; } set { lastTilePosition = value; } }
        public bool RunningFullSpeed { get { return runningFullSpeed; } set { runningFullSpeed = value; } }
        public bool CanWarp { get { return canWarp; } set { canWarp = value; } }
        public WarpLocation WarpAvailable { get { return warpAvailable; } set { warpAvailable = value; } }
        public AnimatedSprite Heart { get { return heart; } }
        public bool Climbing { get { return climbing; } }
        public bool SwitchingStage { get { return switchingStage; } }
        #endregion

        #region Constructors

        /// <summary>
        /// Builds the timer table, the dialogue box and heart sprites, and the input bindings. The
        /// type is left NORMAL and the hitbox is reset here. Health, speeds and the starting
        /// animation are set later by Activate.
        /// </summary>
        public Player(Vector2 position, Color color, Texture2D texture, float rotation, Vector2 origin, Vector2 scale,
            SpriteEffects spriteEffects, float layer, Animation currentAnimation, Rectangle hitbox,
            Vector2 hitboxOffset, CollisionType collisionType, bool movable, bool active, bool visible, Vector2 velocity,
            Vector2 acceleration, Vector2 drag, Vector2 maxVelocity, CollisionHandler localCollisionHandler, SpriteFont font, int playerIndex, PlayerSelection playerSelection)
            : base(position, color, texture, rotation, origin, scale, spriteEffects, layer, currentAnimation, hitbox, 
                hitboxOffset, collisionType, movable, active, visible, velocity, acceleration, drag, maxVelocity)
        {
            this.playerSelection = playerSelection;
            // Timers is indexed by a TimerNameType cast to int, and only the slots filled below
            // hold a timer. Durations are in milliseconds; for example, 4000 is the post-hit
            // invincibility and 20000 is the stage switch.
            Timers = new TimerCustom[32];
            // Length of the held-jump boost. HandleInput advances this timer by a fixed 16 per
            // call, so 96 covers about six calls whatever the frame rate.
            Timers[(int)TimerNameType.JUMP_TIMER_NAME] = new TimerCustom(96);
            Timers[(int)TimerNameType.HIT_INVINCIBLE_TIMER] = new TimerCustom(4000);
            // Length of a forced bounce. It is also advanced 16 per call, so it lasts about 31
            // calls.
            Timers[(int)TimerNameType.FORCED_JUMP_TIMER_NAME] = new TimerCustom(500);
            Timers[(int)TimerNameType.SWITCHING_STAGE_TIMER] = new TimerCustom(20000);
            Timers[(int)TimerNameType.SPIKE_HURT] = new TimerCustom(16);
            // Drowning interval: one health point per 2000 ms spent in rippling water. Marking it
            // complete at creation means the first rippling frame already counts as due.
            Timers[(int)TimerNameType.UNDERWATER_TIMER_NAME] = new TimerCustom(2000);
            Timers[(int)TimerNameType.UNDERWATER_TIMER_NAME].ForceComplete();
            // Interval between gravity-flipper afterimages spawned by Update.
            Timers[(int)TimerNameType.GRAVITY_FLIPPER_TIMER] = new TimerCustom(100);
            Timers[(int)TimerNameType.JUMP_TIMER_NAME].MaxMilliseconds = 96;
            // Pickup animation length. hitBottom overwrites it with 500 or 1000, depending on the
            // enemy's scale, whenever the player lands on a new enemy.
            Timers[(int)TimerNameType.PICKUP_TIMER_NAME] = new TimerCustom(400);
            Timers[(int)TimerNameType.CLIMB_TIMER_NAME] = new TimerCustom(80);
            // Short invincibility after taking a gravity flipper. ProcessDamage checks it and
            // Update counts it down.
            Timers[(int)TimerNameType.INVINCIBLE_GRAV_FLIP_TIMER] = new TimerCustom(128);
            Timers[(int)TimerNameType.SHOW_DIALOGUE_TIMER] = new TimerCustom(8000);
            // Delay between revealed letters. HandleInput drops it to 16 while throw is held.
            Timers[(int)TimerNameType.TALKING_TIMER] = new TimerCustom(80);
            Timers[(int)TimerNameType.RESET_TIMER] = new TimerCustom(3500);
            Timers[(int)TimerNameType.SKIP_DIALOGUE_TIMER] = new TimerCustom(70);
            Timers[(int)TimerNameType.DELAY_REMOVE] = new TimerCustom(250);
            Timers[(int)TimerNameType.LAST_STAGE_LANDED] = new TimerCustom(500);
            // Window after a throw during which catchEnemy refuses any catch, so a thrown enemy
            // still overlapping the player is not caught straight back.
            Timers[(int)TimerNameType.THROW_SAFETY_TIMER] = new TimerCustom(64);
            Timers[(int)TimerNameType.ANIM_TIMER] = new TimerCustom(128);
            this.playerIndex = playerIndex;
            type = EntityType.NORMAL;
            resetBoundingRectangle();
            this.font = font;
            // Semi-transparent dark blue box drawn from the player's texture. Update keeps it
            // above the player, and Draw shows it only while talking.
            dialogueBox =
                new AnimatedSprite(new Vector2(0, 0), new Color(0, 0, 150, 200), texture, 0, Vector2.Zero, Vector2.One,
                                   spriteEffects, 0.01f, Animation.getAnimation(AnimationName.DialogueBox));

            // The heart sprite is never drawn as itself. Update animates it, and Draw copies its
            // source rectangle, colour and transform once per health point.
            heart = new AnimatedSprite(new Vector2(0, 0), Color.White, texture, 0, Vector2.Zero, Vector2.One,
                                   spriteEffects, 0.011f, Animation.getAnimation(((int)EntityType.HEART).ToString()));

            // Indexes 1, 3 and 4 all use the player-one bindings and 2 uses the player-two set.
            // playerIndex must be 1 to 4 for HandleInput to have a binding to read.
            switch (playerIndex)
            {
                case 1:
                case 3:
                case 4:
                    controllerBinding = new ControllerBinding(Global.jumpKeyPlayer1, Global.jumpButtonPlayer1,
                                                              Global.pickupKeyPlayer1, Global.pickupButtonPlayer1,
                                                              Global.throwKeyPlayer1, Global.throwButtonPlayer1,
                                                              Global.upKeyPlayer1, Global.upButtonPlayer1,
                                                              Global.upButton2Player1, Global.downKeyPlayer1,
                                                              Global.downButtonPlayer1, Global.downButton2Player1,
                                                              Global.leftKeyPlayer1, Global.leftButtonPlayer1,
                                                              Global.leftButton2Player1, Global.rightKeyPlayer1,
                                                              Global.rightButtonPlayer1, Global.rightButton2Player1);
                    break;
                case 2:
                    controllerBinding = new ControllerBinding(Global.jumpKeyPlayer2, Global.jumpButtonPlayer2,
                                                              Global.pickupKeyPlayer2, Global.pickupButtonPlayer2,
                                                              Global.throwKeyPlayer2,
                                                              Global.throwButtonPlayer2, Global.upKeyPlayer2,
                                                              Global.upButtonPlayer2, Global.upButton2Player2,
                                                              Global.downKeyPlayer2, Global.downButtonPlayer2,
                                                              Global.downButton2Player2, Global.leftKeyPlayer2,
                                                              Global.leftButtonPlayer2, Global.leftButton2Player2,
                                                              Global.rightKeyPlayer2, Global.rightButtonPlayer2,
                                                              Global.rightButton2Player2);
                    break;

            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Brings the player into a level. It adopts the given type only if the current one is
        /// still the generic NORMAL or NORMAL_UNINITIALIZED, clears holding state, resets hitbox
        /// and layer, and sets speeds and health through ProcessType. Health is first set to 1 and
        /// only becomes 3 when ProcessType recognises the passed type.
        /// </summary>
        public override void Activate(Vector2 position, EntityType type, Level level, Facing facing)
        {
            base.Activate(position, type, level, facing);
            if (this.type == EntityType.NORMAL_UNINITIALIZED ||
                        this.type == EntityType.NORMAL)
            {
                this.type = type;
            }
            if (isQueen)
            {
                SwitchAnimation(QUEEN_STANDING);
            }
            else
            {
                SwitchAnimation(KING_STANDING);
            }

            movable = true;
            resetBoundingRectangle();
            layer = Global.playerLayer;
            canWarp = false;
            health = 1;
            // With the underwater timer marked complete, a player found in rippling water on the
            // first Update takes damage at once. Otherwise Update resets it to a full 2000 ms
            // count.
            Timers[(int)TimerNameType.UNDERWATER_TIMER_NAME].ForceComplete();
            ProcessType(type);
            standOnEnemy = null;
            carryingEnemy = null;
            grabbingEnemy = null;
            onIce = false;
            lockedInput = false;
            switchingStage = false;
            // Levels whose name contains "Secret" start the player facing left, and all others
            // face right. Update uses the same name test to choose the exit transition.
            if (Level.Name.ToString().Contains("Secret"))
            {
                this.facing = Facing.left;
            }
            else
            {
                this.facing = Facing.right;
            }
        }

        /// <summary>
        /// Copies movement tuning from Global and sets full health, but only for the NORMAL type.
        /// Any other type changes nothing: speeds keep their previous values and health stays at
        /// the 1 set by Activate.
        /// </summary>
        private void ProcessType(EntityType type)
        {
            switch (type)
            {
                case EntityType.NORMAL:
                    walkSpeed = Global.walkSpeed;
                    jumpSpeed = Global.jumpSpeed;
                    drag.X = Global.dragX;
                    drag.Y = Global.dragY;
                    maxVelocity.X = Global.maxVelocityX;
                    maxVelocity.Y = Global.maxVelocityY;
                    acceleration.Y = Global.accelerationY;
                    health = 3;
                    break;
            }
        }

        /// <summary>
        /// Costs one health point. It is skipped inside the post-hit invincibility window, during a
        /// stage switch, while falling in the air, during the brief gravity-flipper shield, and for
        /// harmless enemy states, harmless types or contact limited to a held enemy. A null entity,
        /// as used for drowning, skips only the event-specific checks.
        /// </summary>
        protected void ProcessDamage(Entity entity)
        {
            if (isTimerDone(TimerNameType.HIT_INVINCIBLE_TIMER) && !switchingStage)
            {
                // An airborne player moving downward takes no damage, so coming down onto an enemy
                // is never a hit.
                if (!isOnSomething && velocity.Y > 0)
                {
                    return;
                }
                if (carryingEnemy != null && carryingEnemy.Type == EntityType.GRAVITY_FLIPPER && !isTimerDone(TimerNameType.INVINCIBLE_GRAV_FLIP_TIMER))
                {
                    return;
                }
                if (entity is Event)
                {
                    Event e = (Event) entity;
                    // Frozen, stunned, time-stopped or eye-hurt enemies are harmless, as are the
                    // listed object types whatever their state.
                    if (e.enemyState == EnemyState.Frozen ||
                        e.enemyState == EnemyState.Stunned ||
                        e.enemyState == EnemyState.Time_Stopped ||
                        e.enemyState == EnemyState.EyeHurt ||
                        e.Type == EntityType.DRILLABLE_ROCK ||
                        e.Type == EntityType.DROPPING_BLOCK ||
                        e.Type == EntityType.CHAKRAM ||
                        e.Type == EntityType.LOTUS ||
                        e.Type == EntityType.SHELL ||
                        e.Type == EntityType.MACE ||
                        e.Type == EntityType.SHOOTS_LEFT ||
                        e.Type == EntityType.SHOOTS_LEFT_BLUE ||
                        e.Type == EntityType.SHOOTS_RIGHT ||
                        e.Type == EntityType.SHOOTS_RIGHT_BLUE)
                    {
                        return;
                    }
                    // While riding, only contact with the upper body counts. The test box runs
                    // from 16 px above the hitbox top to 32 px above its bottom. For a hitbox at Y
                    // 100 with height 39, that is Y 84 to 107, so hits landing on the ridden
                    // enemy's lower part are ignored.
                    if (grabbingEnemy != null)
                    {
                        Rectangle r = HitboxWorld();
                        r = new Rectangle(r.X, r.Y - 16, r.Width, r.Height - 16);
                        Rectangle h = entity.HitboxWorld();

                        if (!h.Intersects(r))
                        {
                            return;
                        }
                    }
                    else if (carryingEnemy != null)
                    {
                        // While carrying, the carried enemy occupies the top 16 px. The test box
                        // therefore starts 16 px below the hitbox top and is widened by 1 px on
                        // each side, so touches that reach only the carried enemy do not hurt.
                        Rectangle r = HitboxWorld();
                        r = new Rectangle(r.X - 1, r.Y + 16, r.Width + 2, r.Height - 16);                        
                        Rectangle h = entity.HitboxWorld();
                        if (!h.Intersects(r))
                        {
                            return;
                        }
                    }
                }
                // The invincibility timer restarts on each hit. Update advances it and flashes the
                // sprite until it completes.
                tookDamage = true;
                ScreenManager.audioManager.PlaySound("DamageNew 1");
                health--;
                resetTimer(TimerNameType.HIT_INVINCIBLE_TIMER);
            }
        }

        /// <summary>
        /// Handles contact on the player's left side. Thrown or rebounding events, except fire,
        /// shooters and the two hand types, are caught when possible and never hurt. Other events
        /// go through ProcessDamage, and unfrozen horizontal fire or boss shots burst into smoke
        /// and are removed. Tiles block only while the player moves left.
        /// </summary>
        public override void hitLeft(Entity entity)
        {
            // Runs first, so an end tile starts a stage switch whatever else the contact does.
            HandleAnyCollision(entity);
            if (entity is Event)
            {
                Event e = (Event)entity;
                if (e.pickupGrabState == PickupGrabState.Thrown)
                {
                    if (e.Type != EntityType.VERTICAL_FIRE && e.Type != EntityType.SHOOTS_LEFT &&
                        e.Type != EntityType.SHOOTS_LEFT_BLUE && e.Type != EntityType.SHOOTS_RIGHT &&
                        e.Type != EntityType.SHOOTS_RIGHT_BLUE && e.Type != EntityType.LEFT_HAND &&
                        e.Type != EntityType.RIGHT_HAND)
                    {
                        catchEnemy(e);
                    }
                }
                // A side catch needs the event's hitbox top above the player's and empty hands.
                // Otherwise the base collision separates them. Either way the method returns
                // before ProcessDamage, so these events never hurt.
                if (e.pickupGrabState == PickupGrabState.Rebounding ||
                    e.pickupGrabState == PickupGrabState.Thrown)
                {
                    if (e.Type != EntityType.VERTICAL_FIRE && e.Type != EntityType.SHOOTS_LEFT &&
                        e.Type != EntityType.SHOOTS_LEFT_BLUE && e.Type != EntityType.SHOOTS_RIGHT &&
                        e.Type != EntityType.SHOOTS_RIGHT_BLUE && e.Type != EntityType.LEFT_HAND &&
                        e.Type != EntityType.RIGHT_HAND)
                    {
                        Rectangle rect = HitboxWorld();
                        if (rect.Top > entity.HitboxWorld().Top && carryingEnemy == null)
                        {
                            catchEnemy(e);
                            return;
                        }
                        base.hitLeft(entity);
                        return;
                    }
                }
                ProcessDamage(entity);

                if (e.enemyState != EnemyState.Frozen)
                {
                    // Unfrozen fire and boss shots vanish into four smoke puffs at the corners of
                    // an 8 px square at the event's position. The method then returns without
                    // running the base collision.
                    if (e.Type == EntityType.HORIZONTAL_FIRE || e.Type == EntityType.BOSS4_SHOT )
                    {
                        Level.spawnEvent(entity.Position, EntityType.SMOKE);
                        Level.spawnEvent(entity.Position + new Vector2(8, 0), EntityType.SMOKE);
                        Level.spawnEvent(entity.Position + new Vector2(8, 8), EntityType.SMOKE);
                        Level.spawnEvent(entity.Position + new Vector2(0, 8), EntityType.SMOKE);
                        Level.removeEvent(e);
                        return;
                    }
                }
            }
            // Events always get the base side collision. Tiles get it only when velocity.X is
            // negative, so a tile touched while moving away or standing still does not push the
            // player.
            if (entity is Event)
            {
                base.hitLeft(entity);
            }
            else
            {
                if (velocity.X < 0)
                {
                    base.hitLeft(entity);
                }
            }

        }

        /// <summary>
        /// Handles contact above the head. For events, it renews the carried enemy, lets certain
        /// hazards hurt, catches thrown events, and takes a gravity flipper when jumping into it.
        /// For tiles, it lets a carried item drop into its matching stone tile and lets spikes hurt
        /// an empty-handed player. Last, a ceiling counts as ground when gravity is zero or
        /// inverted.
        /// </summary>
        public override void hitTop(Entity entity)
        {
            HandleAnyCollision(entity);
            if (entity is Event)
            {

                Event e = (Event) entity;
                // The carried enemy touching the head is expected. notifyPickup is repeated and
                // nothing else happens.
                if (e == carryingEnemy)
                {
                    e.notifyPickup(this);
                    return;
                }
                if (e.Type == EntityType.CARFEE || e.Type == EntityType.VERTICAL_FIRE || e.Type == EntityType.BOSS4_LEG ||
                    e.Type == EntityType.STALACTITE || e.Type == EntityType.STALACTITE_LEFT ||
                    e.Type == EntityType.STALACTITE_RIGHT || e.Type == EntityType.SPIKY_MASHER_LEFT_RIGHT ||
                    e.Type == EntityType.SPIKY_MASHER_UP_DOWN)
                {
                    ProcessDamage(entity);
                }
                if (e.pickupGrabState == PickupGrabState.Thrown)
                {
                    catchEnemy(e);
                }
                if (e.pickupGrabState == PickupGrabState.Rebounding ||
                    e.pickupGrabState == PickupGrabState.Thrown)
                {
                    Rectangle rect = HitboxWorld();
                    if (rect.Top > entity.HitboxWorld().Top && carryingEnemy == null)
                    {
                        catchEnemy(e);
                        return;
                    }
                }
                // Jumping upward (negative velocity.Y) into a gravity flipper with empty hands
                // catches it. standOnEnemy is cleared because the player is leaving what they
                // stood on.
                if (carryingEnemy == null && grabbingEnemy == null && e.Type == EntityType.GRAVITY_FLIPPER && velocity.Y < 0)
                {
                    catchEnemy(e);
                    standOnEnemy = null;
                    return;
                }
                // Carrying a flipper inverts gravity, so an event overhead acts as ground. The
                // player is pushed back down by jumpSpeed, and forceJump continues the push in
                // HandleInput.
                if (carryingEnemy != null && carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {

                    velocity.Y = 0;
                    resetTimer(TimerNameType.JUMP_TIMER_NAME);
                    velocity.Y += jumpSpeed;
                    forceJump = true;
                }
            }
            else
            {
                if (carryingEnemy != null)
                {
                    // A carried chakram, lotus, shell or mace touching its own stone counterpart
                    // tile is handed over through LoseCarryingEvent. Any other pairing leaves it
                    // in hand.
                    if (carryingEnemy.Type == EntityType.CHAKRAM ||
                        carryingEnemy.Type == EntityType.LOTUS ||
                        carryingEnemy.Type == EntityType.SHELL ||
                        carryingEnemy.Type == EntityType.MACE)
                    {

                        if (carryingEnemy.Type == EntityType.CHAKRAM && entity.Type == EntityType.STONE_CHAKRAM)
                        {
                            LoseCarryingEvent(entity);
                        }
                        else if (carryingEnemy.Type == EntityType.LOTUS && entity.Type == EntityType.STONE_LOTUS)
                        {
                            LoseCarryingEvent(entity);
                        }
                        else if (carryingEnemy.Type == EntityType.SHELL && entity.Type == EntityType.STONE_SHELL)
                        {
                            LoseCarryingEvent(entity);
                        }
                        else if (carryingEnemy.Type == EntityType.MACE && entity.Type == EntityType.STONE_MACE)
                        {
                            LoseCarryingEvent(entity);
                        }
                    }
                }

                // Spike and stalactite tiles overhead hurt only an empty-handed player; a carried
                // enemy shields the head.
                if (entity.Type == EntityType.LAST_STAGE_SPIKE || entity.Type == EntityType.DAMAGE_SPIKE2 || entity.Type == EntityType.DAMAGE_SPIKE3 || entity.Type == EntityType.STALACTITE)
                {
                    if (carryingEnemy == null)
                    {
                        ProcessDamage(entity);
                    }
                }

            }

            // acceleration.Y is zero while climbing and negative while carrying a flipper, and
            // then the ceiling acts as ground: jumping is re-armed and vertical speed stops. With
            // normal gravity, the afterimage timer is completed instead, so a held flipper spawns
            // an image on the next Update.
            if (acceleration.Y <= 0)
            {
                canJump = true;
                isOnSomething = true;
                velocity.Y = 0f;
            }
            else
            {
                Timers[(int)TimerNameType.GRAVITY_FLIPPER_TIMER].ForceComplete();
            }
        }

        /// <summary>
        /// Hands the carried enemy over to a tile. The player first moves down by the enemy's
        /// height, which keeps the feet in place once the hitbox shrinks back. The enemy then
        /// glides and spins to the tile, and the tile's hitbox becomes 14 by 14. The height is read
        /// before carryingEnemy is cleared, so that order must stay.
        /// </summary>
        private void LoseCarryingEvent(Entity entity)
        {
            position = new Vector2(position.X, position.Y + carryingEnemy.HitboxWorld().Height);
            RenderOffset = new Vector2(0, 0);
            carryingEnemy.LerpAndSpinTo(entity);
            carryingEnemy = null;
            resetBoundingRectangle();
            entity.hitbox = new Rectangle(0, 0, 14, 14);
            ScreenManager.audioManager.PlaySound("Expanding 1");
        }

        /// <summary>
        /// Handles contact below the feet. This covers hard-landing smoke, riding the same enemy,
        /// bouncing off events while riding, choosing a new enemy to stand on, hazards that hurt
        /// underfoot, ice detection and spike tiles. Any path reaching the end re-arms canJump and
        /// rewinds the forced-jump timer.
        /// </summary>
        public override void hitBottom(Entity entity)
        {
            HandleAnyCollision(entity);
            // Still on the same enemy: the player copies its horizontal speed so they move
            // together.
            if (entity == standOnEnemy)
            {
                isOnSomething = true;
                velocity.X = standOnEnemy.Velocity.X;
            }
            // Only downward or zero vertical speed goes through the base landing, so a player
            // rising past the contact is not snapped onto it.
            if (velocity.Y >= 0)
            {
                Rectangle r = HitboxWorld();
                // A hard landing means falling faster than 250 after the current animation frame
                // has shown for over 300 ms. It throws five smoke puffs at 6 px steps starting 10
                // px left of the hitbox, each with random drift, and plays the landing sound on
                // every pass.
                if (velocity.Y > 250 && CurrentAnimation.FrameList[CurrentAnimation.CurrentFrameIndex].CurrentMilliseconds > 300)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Event smoke = Level.spawnEvent(new Vector2(r.X - 10 + (i * 6), r.Bottom - 4), EntityType.SMOKE);
                        smoke.Acceleration = new Vector2(-10 + (i * Level.rand.Next(3, 7)), Level.rand.Next(4, 8));
                        ScreenManager.audioManager.PlaySound("Landing 3");
                    }
                }
                base.hitBottom(entity);
            }

            // Riding an enemy onto another event bounces the player up by jumpSpeed with
            // forceJump. If the ridden enemy is the ice type, the event below is frozen first.
            if ((entity is Event && grabbingEnemy != null))
            {
                Event e = (Event)entity;
                if (grabbingEnemy.Type == EntityType.ICE_DUDE)
                {
                    if (e.enemyState != EnemyState.Frozen)
                    {
                        e.enemyState = EnemyState.Frozen;
                    }
                }
                velocity.Y = 0;
                resetTimer(TimerNameType.JUMP_TIMER_NAME);
                velocity.Y -= jumpSpeed;
                forceJump = true;
            }
            else if (entity is Event && standOnEnemy == null && carryingEnemy != entity)
            {
                // With a gravity flipper in hand, an event below is never taken as ground.
                if (carryingEnemy != null)
                {
                    if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                    {
                        return;
                    }
                }
                // The event becomes standOnEnemy and sets the pickup length: 500 ms at vertical
                // scale 1, otherwise 1000 ms.
                standOnEnemy = (Event)entity;
                velocity.X = standOnEnemy.Velocity.X;
                if (standOnEnemy.Scale.Y == 1)
                {
                    Timers[(int)TimerNameType.PICKUP_TIMER_NAME].MaxMilliseconds = 500;
                }
                else
                {
                    Timers[(int)TimerNameType.PICKUP_TIMER_NAME].MaxMilliseconds = 1000;
                }
                // Unfrozen horizontal fire hurts, bursts into four smoke puffs and is removed.
                // Vertical fire, the masher types and the other listed hazard hurt and are not
                // stood on.
                if (standOnEnemy.enemyState != EnemyState.Frozen && standOnEnemy.Type == EntityType.HORIZONTAL_FIRE)
                {
                    ProcessDamage(entity);
                    standOnEnemy = null;
                    Level.spawnEvent(entity.Position, EntityType.SMOKE);
                    Level.spawnEvent(entity.Position + new Vector2(8, 0), EntityType.SMOKE);
                    Level.spawnEvent(entity.Position + new Vector2(8, 8), EntityType.SMOKE);
                    Level.spawnEvent(entity.Position + new Vector2(0, 8), EntityType.SMOKE);
                    Level.removeEvent((Event)entity);
                }
                else if (standOnEnemy.Type == EntityType.VERTICAL_FIRE || standOnEnemy.Type == EntityType.CARFEE  
                    || standOnEnemy.Type == EntityType.SPIKY_MASHER_UP_DOWN || standOnEnemy.Type == EntityType.SPIKY_MASHER_LEFT_RIGHT)
                {
                    ProcessDamage(entity);
                    standOnEnemy = null;
                }
            }
            else if (entity is Event && ((Event)entity).pickupGrabState == PickupGrabState.Thrown)
            {
                return;
            }
            resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
            canJump = true;
            // A tile becomes standOnTile and ends any forced bounce. A tile whose animation is
            // named "1933" sets onIce, and any other tile clears it.
            if (!(entity is Event))
            {
                standOnTile = entity;
                forceJump = false;
                if (entity.CurrentAnimation.Name == "1933")
                {
                    onIce = true;
                }
                else
                {
                    onIce = false;
                }
                // Spike and stalactite tiles underfoot hurt, except while riding a drill-type
                // enemy. In that case the screen shakes and the player bounces up instead.
                if (entity.Type == EntityType.LAST_STAGE_SPIKE || entity.Type == EntityType.DAMAGE_SPIKE2 || entity.Type == EntityType.DAMAGE_SPIKE3 || entity.Type == EntityType.STALACTITE)
                {
                    if (grabbingEnemy != null)
                    {
                        if (grabbingEnemy.Type == EntityType.DRILL)
                        {
                            Level.shake(64, 0, 3, true);
                            velocity.Y = 0;
                            resetTimer(TimerNameType.JUMP_TIMER_NAME);
                            velocity.Y -= jumpSpeed;
                            forceJump = true;
                            return;
                        }
                    }
                    else
                    {
                        ProcessDamage(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of hitLeft for the right side, with two differences. The rebound catch also
        /// requires the event to be pickupAble, and tiles block only when velocity.X is positive.
        /// </summary>
        public override void hitRight(Entity entity)
        {
            HandleAnyCollision(entity);
            if (entity is Event)
            {
                Event e = (Event)entity;
                if (e.pickupGrabState == PickupGrabState.Thrown)
                {
                    if (e.Type != EntityType.VERTICAL_FIRE && e.Type != EntityType.SHOOTS_LEFT &&
                        e.Type != EntityType.SHOOTS_LEFT_BLUE && e.Type != EntityType.SHOOTS_RIGHT &&
                        e.Type != EntityType.SHOOTS_RIGHT_BLUE && e.Type != EntityType.LEFT_HAND &&
                        e.Type != EntityType.RIGHT_HAND)
                    {
                        catchEnemy(e);
                    }

                }
                if (e.pickupGrabState == PickupGrabState.Rebounding ||
                    e.pickupGrabState == PickupGrabState.Thrown)
                {
                    if (e.Type != EntityType.VERTICAL_FIRE && e.Type != EntityType.SHOOTS_LEFT &&
                        e.Type != EntityType.SHOOTS_LEFT_BLUE && e.Type != EntityType.SHOOTS_RIGHT &&
                        e.Type != EntityType.SHOOTS_RIGHT_BLUE && e.Type != EntityType.LEFT_HAND &&
                        e.Type != EntityType.RIGHT_HAND)
                    {
                        Rectangle rect = HitboxWorld();
                        if (rect.Top > entity.HitboxWorld().Top && carryingEnemy == null && e.pickupAble)
                        {
                            catchEnemy(e);
                            return;
                        }
                        base.hitRight(entity);
                        return;
                    }
                }
                ProcessDamage(entity);
                if (e.enemyState != EnemyState.Frozen)
                {
                    if (e.Type == EntityType.HORIZONTAL_FIRE || e.Type == EntityType.BOSS4_SHOT)
                    {
                        Level.spawnEvent(entity.Position, EntityType.SMOKE);
                        Level.spawnEvent(entity.Position + new Vector2(8, 0), EntityType.SMOKE);
                        Level.spawnEvent(entity.Position + new Vector2(8, 8), EntityType.SMOKE);
                        Level.spawnEvent(entity.Position + new Vector2(0, 8), EntityType.SMOKE);
                        Level.removeEvent(e);
                        return;
                    }
                }
            }
            if (entity is Event)
            {
                base.hitRight(entity);
            }
            else
            {
                if (velocity.X > 0)
                {
                    base.hitRight(entity);
                }
            }

        }

        /// <summary>
        /// Touching an end tile while a warp destination is set starts the same stage switch as the
        /// Up-press warp in HandleInput. Sounds stop, the transition sound plays, the destination
        /// is copied, and all motion is zeroed so the player stays still during the transition.
        /// </summary>
        private void HandleAnyCollision(Entity entity)
        {
            if (entity.Type == EntityType.END_TILE)
            {
                if (warpAvailable != null)
                {
                    ScreenManager.audioManager.StopAllSounds();
                    Level.TurnOffLevelSounds = true;
                    ScreenManager.audioManager.PlaySound("Sitar_Transition");
                    switchingStage = true;
                    // A copy is kept because Update clears warpAvailable every frame, while the
                    // switch reads the destination only once SWITCHING_STAGE_TIMER completes.
                    tempWarpAvailable = new WarpLocation(warpAvailable.LevelName, warpAvailable.Tileposition);
                    velocity = Vector2.Zero;
                    PreviousVelocity = Vector2.Zero;
                    desiredPosition = position;
                    moving = false;
                    remainderVelocity = Vector2.Zero;
                }
            }
        }

        /// <summary>
        /// Returns per-life state to defaults: empty hands, no dialogue, no warp, health of 3 and a
        /// fresh 32-entry ripple array. Unlike Activate, it leaves the hitbox, animation, speeds,
        /// switchingStage and lockedInput as they are.
        /// </summary>
        public override void SoftReset()
        {
            base.SoftReset();
            moving = false;
            talking = false;
            canJump = false;
            standOnEnemy = null;
            carryingEnemy = null;
            grabbingEnemy = null;
            talkingTo = null;
            lastKnownPosition = null;
            lastTilePosition = Vector2.Zero;
            canWarp = false;
            isRunning = false;
            runningFullSpeed = false;
            health = 3;
            warpAvailable = null;
            climbing = false;
            letterPosition = 0;
            tookDamage = false;
            rippleArray = new sbyte[32];
        }

        /// <summary>
        /// Per-frame logic, in this order: the stage switch (which returns early), sprite and timer
        /// upkeep, typewriter dialogue, and keeping a carried or ridden enemy attached. It then
        /// handles riding a stood-on enemy, falling out of the level, hit flashing, animation
        /// choice, climbing end, rain and current forces, and drowning. Attached enemies are placed
        /// after base.Update has run for the player.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // While switching, nothing else runs. Input stays locked, the level plays its exit
            // transition and door animations, and when the timer completes the level loads
            // tempWarpAvailable and input unlocks.
            if (switchingStage)
            {
                if (isTimerDone(TimerNameType.SWITCHING_STAGE_TIMER))
                {
                    resetTimer(TimerNameType.SWITCHING_STAGE_TIMER);
                    lockedInput = false;
                    Level.setStage(tempWarpAvailable);
                    velocity = Vector2.Zero;
                    PreviousVelocity = Vector2.Zero;
                    desiredPosition = position;
                }
                else
                {
                    if (Level.Name.ToString().Contains("Secret"))
                    {
                        Level.TransitionOffStage(gameTime, LevelTransitionType.FadeToBlackTileScaleSmall);
                    }
                    else
                    {
                        Level.TransitionOffStage(gameTime, LevelTransitionType.GoBlackOneTileAtATime);
                    }
                    lockInput();
                    Level.switchDoorAnimations();
                    if (!tookDamage)
                    {
                        tookDamage = true;
                    }
                    updateTimer(TimerNameType.SWITCHING_STAGE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                }
                return;
            }
            heart.Update(gameTime);
            // The dialogue box sits 43 px left of and 100 px above the player's position.
            dialogueBox.Position = Position + new Vector2(-43, -100);
            dialogueBox.Update(gameTime);
            base.Update(gameTime);
            // A right-facing player is drawn flipped, so the source art faces left.
            switch (facing)
            {
                case Facing.right:
                    spriteEffects = SpriteEffects.FlipHorizontally;
                    break;
                case Facing.left:
                    spriteEffects = SpriteEffects.None;
                    break;
            }

            // The throw safety and flipper invincibility timers only count down while not done.
            // catchEnemy and ProcessDamage read them.
            if (!isTimerDone(TimerNameType.THROW_SAFETY_TIMER))
            {
                updateTimer(TimerNameType.THROW_SAFETY_TIMER, gameTime.ElapsedGameTime.Milliseconds);
            }

            if (!isTimerDone(TimerNameType.INVINCIBLE_GRAV_FLIP_TIMER))
            {
                updateTimer(TimerNameType.INVINCIBLE_GRAV_FLIP_TIMER, gameTime.ElapsedGameTime.Milliseconds);
            }
            warpAvailable = null;
            // Typewriter effect. Each time TALKING_TIMER completes, one more letter of the current
            // page is revealed and a voice blip plays. Its volume and pitch come from that letter,
            // and its voice from the speaker's type group; the fallback branches also add a pan
            // from getPan. Once the page is fully shown, nothing more happens until HandleInput
            // turns the page.
            if (talking)
            {
                updateTimer(TimerNameType.TALKING_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                if (isTimerDone(TimerNameType.TALKING_TIMER))
                {
                    resetTimer(TimerNameType.TALKING_TIMER);
                    // letterPosition is incremented before getVolume and getPitch read the
                    // character at letterPosition - 1, so they always see the letter just
                    // revealed.
                    if (letterPosition < dialogueArray[dialogueIndex].Length)
                    {
                        letterPosition++;
                        if (talkingTo.Type == EntityType.ADAM ||
                                                    talkingTo.Type == EntityType.BANJOMIKE ||
                                                    talkingTo.Type == EntityType.PARISH ||
                                                    talkingTo.Type == EntityType.MATCHSTICK ||
                                                    talkingTo.Type == EntityType.MYSTIC ||
                                                    talkingTo.Type == EntityType.GREEN_GUY ||
                                                    talkingTo.Type == EntityType.DUDE_ATTENDANT ||
                                                    talkingTo.Type == EntityType.WARLOCK ||
                                                    talkingTo.Type == EntityType.BUFFALO_DEMON)
                        {
                            ScreenManager.audioManager.PlaySound("MaleVoice 3", getVolume(), getPitch(), 0, false);
                        }
                        else if (talkingTo.Type == EntityType.REDGIRL ||
                                 talkingTo.Type == EntityType.GREENGIRL ||
                                 talkingTo.Type == EntityType.RED_ATTENDANT ||
                                 talkingTo.Type == EntityType.CYAN_LADY ||
                                 talkingTo.Type == EntityType.LINCOLN ||
                                 talkingTo.Type == EntityType.KONRAD ||
                                 talkingTo.Type == EntityType.STEPH)
                        {
                            ScreenManager.audioManager.PlaySound("FemaleVoice 2", getVolume(), getPitch(), 0, false);
                        }
                        else if ((talkingTo.Type.ToString() == "128") && Level.Name.ToString().Contains("Populated"))
                        {
                            ScreenManager.audioManager.PlaySound("MaleVoice 2", getVolume(), getPitch(), getPan(), false);
                        }
                        else
                        {
                            ScreenManager.audioManager.PlaySound("MaleVoice 2", getVolume(), getPitch(),
                                                                 getPan(), false);
                        }
                    }
                }
            }
            // Carried enemy: pinned above the head each frame, given the player's facing, drawn
            // vertically flipped on layer 0, and left with zero velocity so its own physics does
            // not move it.
            if (carryingEnemy != null)
            {
                syncCarryingEnemyPosition();
                carryingEnemy.DesiredPosition = carryingEnemy.Position;
                carryingEnemy.Facing = facing;
                carryingEnemy.SpriteEffectsRef = spriteEffects | SpriteEffects.FlipVertically;
                carryingEnemy.Layer = 0;
                carryingEnemy.Velocity = velocity;
                carryingEnemy.IsOnSomething = isOnSomething;
                carryingEnemy.Velocity = Vector2.Zero;
                // Carrying a gravity flipper inverts gravity. It also leaves a trail of
                // afterimages, one each time the 100 ms timer completes.
                if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    acceleration.Y = Global.accelerationY * -1;
                    updateTimer(TimerNameType.GRAVITY_FLIPPER_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                    if (isTimerDone(TimerNameType.GRAVITY_FLIPPER_TIMER))
                    {
                        Event e = Level.spawnEvent(new Vector2(HitboxWorld().X, HitboxWorld().Y),
                                                   EntityType.GRAVITY_FLIPPER_IMAGE);
                        e.SpriteEffectsRef = SpriteEffectsRef | SpriteEffects.FlipVertically;
                        e.Scale = carryingEnemy.Scale;
                        resetTimer(TimerNameType.GRAVITY_FLIPPER_TIMER);

                    }
                }
                carryingEnemy.WaterRippling = waterRippling;
            }
            else if (grabbingEnemy != null)
            {
                // Horizontal placement of the ridden enemy: offset is the player hitbox centre
                // minus half the enemy's scaled hitbox centre. A player box 16 wide (centre 8) and
                // an enemy box at 0, 16 wide at scale 1 (centre 8, half 4) give 4. The enemy's
                // bottom is lined up with the player's hitbox bottom.
                int offset = hitbox.Center.X + (int)(grabbingEnemy.hitbox.Center.X * grabbingEnemy.Scale.X / 2) * -1;
                grabbingEnemy.Position = new Vector2(HitboxWorld().X + offset, HitboxWorld().Bottom - grabbingEnemy.HitboxWorld().Height);
                
                grabbingEnemy.DesiredPosition = grabbingEnemy.Position;
                // The ridden enemy is given the player's ground tile as its own.
                if (standOnTile != null)
                {
                    grabbingEnemy.standOnTile = standOnTile;
                }
                // RenderOffset shifts the player sprite onto the ridden enemy. Enemies with
                // Scale.X above 1 shift it 12 px facing left or 8 px facing right. Smaller ones
                // use 4 or -2 px and also shift the enemy 4 px left. The Queen is drawn 4 px lower
                // in every case.
                if (facing == Facing.left)
                {
                    if (grabbingEnemy.Scale.X > 1)
                    {
                        if (isQueen)
                        {
                            RenderOffset = new Vector2(12, 4);
                        }
                        else
                        {
                            RenderOffset = new Vector2(12, 0);
                        }
                    }
                    else
                    {
                        if (isQueen)
                        {
                            RenderOffset = new Vector2(4, 4);
                        }
                        else
                        {
                            RenderOffset = new Vector2(4, 0);
                        }
                        grabbingEnemy.RenderOffset = new Vector2(-4, 0);
                    }
                }
                else
                {
                    if (grabbingEnemy.Scale.X > 1)
                    {
                        if (isQueen)
                        {
                            RenderOffset = new Vector2(8, 4);
                        }
                        else
                        {
                            RenderOffset = new Vector2(8, 0);
                        }
                    }
                    else
                    {
                        if (isQueen)
                        {
                            RenderOffset = new Vector2(-2, 4);
                        }
                        else
                        {
                            RenderOffset = new Vector2(-2, 0);
                        }
                        grabbingEnemy.RenderOffset = new Vector2(-4, 0);
                    }
                }
                grabbingEnemy.SpriteEffectsRef = spriteEffects;
                grabbingEnemy.Facing = facing;
                grabbingEnemy.Layer = 0;
                // Riding a gravity flipper keeps normal gravity but still spawns afterimages, 20
                // px lower than when carrying.
                if (grabbingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    acceleration.Y = Global.accelerationY;
                    updateTimer(TimerNameType.GRAVITY_FLIPPER_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                    if (isTimerDone(TimerNameType.GRAVITY_FLIPPER_TIMER))
                    {
                        Event e = Level.spawnEvent(new Vector2(HitboxWorld().X, HitboxWorld().Y + 20), EntityType.GRAVITY_FLIPPER_IMAGE);
                        e.SpriteEffectsRef = SpriteEffectsRef;
                        e.Scale = grabbingEnemy.Scale;
                        resetTimer(TimerNameType.GRAVITY_FLIPPER_TIMER);
                    }
                }
                grabbingEnemy.WaterRippling = waterRippling;
            }
            else if (climbing)
            {
                acceleration.Y = 0;
            }
            else if (!climbing)
            {
                acceleration.Y = Global.accelerationY;
            }
            // Riding a stood-on enemy: the player moves by the enemy's horizontal movement this
            // frame, may jump, and the enemy's hitTop is called with the player.
            if (standOnEnemy != null)
            {
                if (isQueen)
                {
                    position = new Vector2(position.X + standOnEnemy.totalMovementVector.X, position.Y);
                }
                else
                {
                    position = new Vector2(position.X + standOnEnemy.totalMovementVector.X, position.Y);
                }
                desiredPosition = position;
                canJump = true;
                standOnEnemy.hitTop(this);
            }

            // Once the hitbox top passes the level's bottom edge (Level.Height times the tile
            // height, in pixels), health becomes 0 regardless of invincibility.
            if (HitboxWorld().Top > Level.Height * Global.TileSizeY)
            {
                health = 0;
            }
            // Full speed means above 80% of the running maximum. With a maximum of 200, that is
            // any speed over 160.
            runningFullSpeed = ((Math.Abs(Velocity.X) / Global.maxVelocityXRunning) > 0.8f);
            if (!isTimerDone(TimerNameType.HIT_INVINCIBLE_TIMER))
            {
                updateTimer(TimerNameType.HIT_INVINCIBLE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                Flash();
            }
            else
            {
                color = Color.White;
                Visible = true;
            }
            // Climbing alternates frames by height. At a Y that is a multiple of 10 the first
            // climb frame shows, at other multiples of 5 the second, and in between the last
            // choice stays. So 120 gives the first, 125 the second, and 123 no change.
            if (climbing)
            {
                if (position.Y % 10 == 0)
                {
                    if (isQueen)
                    {
                        SwitchAnimation(QUEEN_CLIMB1);
                    }
                    else
                    {
                        SwitchAnimation(KING_CLIMB1);
                    }
                }
                else if (position.Y % 5 == 0)
                {
                    if (isQueen)
                    {
                        SwitchAnimation(QUEEN_CLIMB2);
                    }
                    else
                    {
                        SwitchAnimation(KING_CLIMB2);
                    }
                }
                // Climbing draws the sprite 2 px left and 6 px down.
                if (isQueen)
                {
                    RenderOffset = new Vector2(-2, 6);
                }
                else
                {
                    RenderOffset = new Vector2(-2, 6);
                }
            }
            else
            {
                // A started pickup timer drives the pickup: its animation shows and the timer
                // advances. When it is done, the enemy underfoot is lifted through pickupEnemy, or
                // a ridden enemy is swung up through switchToCarrying. HandleInput starts the
                // timer by advancing it 16 ms.
                if (Timers[(int)TimerNameType.PICKUP_TIMER_NAME].CurrentMilliseconds > 0)
                {
                    if (isQueen)
                    {
                        SwitchAnimation(QUEEN_PICKUP);
                        RenderOffset = new Vector2(0, 7);
                    }
                    else
                    {
                        SwitchAnimation(KING_PICKUP);
                    }
                    updateTimer(TimerNameType.PICKUP_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                    if (isTimerDone(TimerNameType.PICKUP_TIMER_NAME))
                    {
                        resetTimer(TimerNameType.PICKUP_TIMER_NAME);
                        if (grabbingEnemy == null)
                        {
                            pickupEnemy();
                        }
                        else
                        {
                            switchToCarrying();
                        }
                    }
                }
                else
                {
                    // Ground animations. With no horizontal speed and no input, the player shows
                    // standing, standing-with-load or ride. With speed and a held direction, walk,
                    // carry or ride. With speed but no input (sliding), the standing set again.
                    if (velocity.X == 0)
                    {
                        if (isOnSomething || standOnEnemy != null)
                        {
                            if (!moving)
                            {
                                if (grabbingEnemy != null)
                                {
                                    if (isQueen)
                                    {
                                        SwitchAnimation(QUEEN_RIDE);
                                    }
                                    else
                                    {
                                        SwitchAnimation(KING_RIDE);
                                    }
                                }
                                else
                                {
                                    if (carryingEnemy != null)
                                    {
                                        if (isQueen)
                                        {
                                            SwitchAnimation(QUEEN_STANDING_CARRYING);
                                        }
                                        else
                                        {
                                            SwitchAnimation(KING_STANDING_CARRYING);
                                        }
                                    }
                                    else
                                    {
                                        if (isQueen)
                                        {
                                            SwitchAnimation(QUEEN_STANDING);
                                        }
                                        else
                                        {
                                            SwitchAnimation(KING_STANDING);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (velocity.X != 0)
                    {
                        if (isOnSomething || standOnEnemy != null)
                        {
                            if (moving)
                            {
                                if (carryingEnemy != null)
                                {
                                    if (isQueen)
                                    {
                                        SwitchAnimation(QUEEN_CARRY);
                                    }
                                    else
                                    {
                                        SwitchAnimation(KING_CARRY);
                                    }
                                }
                                else if (grabbingEnemy != null)
                                {
                                    if (isQueen)
                                    {
                                        SwitchAnimation(QUEEN_RIDE);
                                    }
                                    else
                                    {
                                        SwitchAnimation(KING_RIDE);
                                    }

                                }
                                else
                                {
                                    if (isQueen)
                                    {
                                        SwitchAnimation(QUEEN_WALK);
                                    }
                                    else
                                    {
                                        SwitchAnimation(KING_WALK);
                                    }

                                }
                            }
                        }
                    }
                    if (velocity.X != 0)
                    {
                        if (isOnSomething || standOnEnemy != null)
                        {
                            if (!moving)
                            {
                                if (carryingEnemy != null)
                                {
                                    if (isQueen)
                                    {
                                        SwitchAnimation(QUEEN_STANDING_CARRYING);
                                    }
                                    else
                                    {
                                        SwitchAnimation(KING_STANDING_CARRYING);
                                    }
                                }
                                else if (grabbingEnemy != null)
                                {
                                    if (isQueen)
                                    {
                                        SwitchAnimation(QUEEN_RIDE);
                                    }
                                    else
                                    {
                                        SwitchAnimation(KING_RIDE);
                                    }
                                }
                                else
                                {
                                    if (isQueen)
                                    {
                                        SwitchAnimation(QUEEN_STANDING);
                                    }
                                    else
                                    {
                                        SwitchAnimation(KING_STANDING);
                                    }
                                }
                            }
                        }
                    }
                    // In the air, upward motion picks the jump set and downward motion the fall
                    // set. While on an enemy, these apply only if a direction is held with no
                    // horizontal speed.
                    if (velocity.Y < 0 && !isOnSomething && (standOnEnemy == null || (velocity.X == 0 && moving))) //while jumping
                    {
                        if (carryingEnemy != null)
                        {
                            if (isQueen)
                            {
                                SwitchAnimation(QUEEN_CARRY_JUMP);
                            }
                            else
                            {
                                SwitchAnimation(KING_CARRY_JUMP);
                            }
                        }
                        else if (grabbingEnemy != null)
                        {
                            if (isQueen)
                            {
                                SwitchAnimation(QUEEN_RIDE_JUMP);
                            }
                            else
                            {
                                SwitchAnimation(KING_RIDE_JUMP);
                            }
                        }
                        else
                        {
                            if (isQueen)
                            {
                                SwitchAnimation(QUEEN_JUMP);
                            }
                            else
                            {
                                SwitchAnimation(KING_JUMP);
                            }
                        }
                    }
                    else if (velocity.Y > 0 && !isOnSomething && (standOnEnemy == null || (velocity.X == 0 && moving)))  //while falling
                    {
                        if (carryingEnemy != null)
                        {
                            if (isQueen)
                            {
                                SwitchAnimation(QUEEN_CARRY_FALL);
                            }
                            else
                            {
                                SwitchAnimation(KING_CARRY_FALL);
                            }
                        }
                        else if (grabbingEnemy != null)
                        {
                            if (isQueen)
                            {
                                SwitchAnimation(QUEEN_GRAB_FALL);
                            }
                            else
                            {
                                SwitchAnimation(KING_GRAB_FALL);
                            }
                        }
                        else
                        {
                            if (isQueen)
                            {
                                SwitchAnimation(QUEEN_FALL);
                            }
                            else
                            {
                                SwitchAnimation(KING_FALL);
                            }
                        }
                    }
                }
            }
            // The hitbox extended 2 px downward must still touch the stood-on enemy. Otherwise the
            // player has left it and standOnEnemy is cleared.
            if (standOnEnemy != null)
            {
                Rectangle standRectangle = HitboxWorld();
                Rectangle topRectangle = new Rectangle(standRectangle.X, standRectangle.Y, standRectangle.Width, standRectangle.Height + 2);
                if (!topRectangle.Intersects(standOnEnemy.HitboxWorld()))
                {
                    standOnEnemy = null;
                }
            }

            // Climbing ends when no tile is found 6 px above the centre of the hitbox top, and the
            // climbing render offset is cleared with it.
            if (climbing)
            {
                Rectangle r = HitboxWorld();
                Vector2 v = new Vector2(r.Center.X, r.Top - 6);
                Vector2 tilePosition = Level.convertPositionToTilePosition(v);
                Entity t = Level.getTile((int)tilePosition.X, (int)tilePosition.Y);
                if (t == null)
                {
                    climbing = false;
                    RenderOffset = Vector2.Zero;
                }
            }
            // A rain event, if present, pushes the player sideways at 1.5 times its own horizontal
            // acceleration, so rain at 100 gives 150. This replaces the tile-based current below.
            Event rain = Level.getFirstInstanceOf(EntityType.RAIN);
            
            if (rain != null && !switchingStage)
            {
                acceleration.X = rain.Acceleration.X * 1.5f;
            }
            else
            {
                // On the ground with normal gravity, the tile 5 px above the hitbox bottom centre
                // sets the sideways push. Flowing-right tiles give 550, flowing-left -550, and
                // downward flow and ordinary tiles 0. The two water types start rippling without
                // changing the push. Impassable or missing tiles leave acceleration.X as it was.
                if (isOnSomething && acceleration.Y > 0)
                {
                    waterRippling = false;
                    Rectangle r = HitboxWorld();
                    Vector2 v = new Vector2(r.Center.X, r.Bottom - 5);
                    Vector2 tilePosition = Level.convertPositionToTilePosition(v);
                    Entity t = Level.getTile((int)tilePosition.X, (int)tilePosition.Y);
                    if (t != null)
                    {
                        if (t.CollisionType != CollisionType.Impassable)
                        {
                            switch (t.Type)
                            {
                                case EntityType.FLOWING_RIGHT1:
                                case EntityType.FLOWING_RIGHT2:
                                    acceleration.X = 550;
                                    break;
                                case EntityType.FLOWING_LEFT1:
                                case EntityType.FLOWING_LEFT2:
                                    acceleration.X = -550;
                                    break;
                                case EntityType.FLOWING_DOWN1:
                                case EntityType.FLOWING_DOWN2:
                                    acceleration.X = 0;
                                    break;
                                case EntityType.WATER2:
                                case EntityType.WATER3:
                                    waterRippling = true;
                                    break;
                                default:
                                    acceleration.X = 0;
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    acceleration.X = 0;
                    waterRippling = false;
                }
            }
            // Every 2000 ms spent continuously in rippling water costs a health point through
            // ProcessDamage(null). Leaving the water restarts the count.
            if (waterRippling)
            {
                updateTimer(TimerNameType.UNDERWATER_TIMER_NAME, gameTime.ElapsedGameTime.Milliseconds);
                if (isTimerDone(TimerNameType.UNDERWATER_TIMER_NAME))
                {
                    resetTimer(TimerNameType.UNDERWATER_TIMER_NAME);
                    ProcessDamage(null);
                }
            }
            else
            {
                resetTimer(TimerNameType.UNDERWATER_TIMER_NAME);
            }
        }

        /// <summary>
        /// True while the pickup timer has been started and not yet reset. Update uses the same
        /// test to play the pickup.
        /// </summary>
        public bool pickingUp()
        {
            return Timers[(int)TimerNameType.PICKUP_TIMER_NAME].CurrentMilliseconds > 0;
        }

        /// <summary>
        /// Places the carried enemy 2 px above the hitbox top (3 px for the King with a non-unit
        /// scale). It also nudges the player sprite through renderOffset.X: 0 for a scale-one
        /// enemy, and 5 or 8 px for larger ones. Only the Queen's placement depends on facing,
        /// using ±2 or ±5 px. carryingEnemy must be set.
        /// </summary>
        private void syncCarryingEnemyPosition()
        {
            int offset = (facing == Facing.left) ? -5 : 5;
            if (isQueen)
            {
                if (facing == Facing.right)
                {
                    renderOffset.X = (carryingEnemy.Scale == Vector2.One) ? 0 : 8;
                    carryingEnemy.Position = (carryingEnemy.Scale == Vector2.One) ? new Vector2(HitboxWorld().X + 2, HitboxWorld().Top - 2) : new Vector2(HitboxWorld().X + offset, HitboxWorld().Top - 2);
                }
                else 
                {
                    renderOffset.X = (carryingEnemy.Scale == Vector2.One) ? 0 : 5;
                    carryingEnemy.Position = (carryingEnemy.Scale == Vector2.One) ? new Vector2(HitboxWorld().X - 2, HitboxWorld().Top - 2) : new Vector2(HitboxWorld().X + offset, HitboxWorld().Top - 2);
                }
            }
            else
            {
                if (facing == Facing.left)
                {
                    renderOffset.X = (carryingEnemy.Scale == Vector2.One) ? 0 : 5;
                    carryingEnemy.Position = (carryingEnemy.Scale == Vector2.One) ? new Vector2(HitboxWorld().X, HitboxWorld().Top - 2) : new Vector2(HitboxWorld().X - 2, HitboxWorld().Top - 3);
                }
                else
                {
                    renderOffset.X = (carryingEnemy.Scale == Vector2.One) ? 0 : 5;
                    carryingEnemy.Position = (carryingEnemy.Scale == Vector2.One) ? new Vector2(HitboxWorld().X, HitboxWorld().Top - 2) : new Vector2(HitboxWorld().X - 2, HitboxWorld().Top - 3);
                }
            }
            
        }
        /// <summary>
        /// Loudness of the blip for the letter just revealed: 1 for each of the 26 uppercase
        /// letters A to Z, and 0 for anything else, so spaces and punctuation are silent. It relies
        /// on letterPosition being at least 1, which Update ensures by incrementing first.
        /// </summary>
        float getVolume()
        {
            float toReturn = 0.0f;
            if (dialogueArray[dialogueIndex].Length >= letterPosition)
            {
                string c = dialogueArray[dialogueIndex].Substring(letterPosition - 1, 1);
                switch (c)
                {
                    case "A":
                    case "I":
                    case "L":
                    case "M":
                    case "N":
                    case "Q":
                    case "S":
                    case "W":
                    case "Y":
                    case "B":
                    case "C":
                    case "D":
                    case "E":
                    case "G":
                    case "P":
                    case "T":
                    case "V":
                    case "X":
                    case "Z":
                    case "F":
                    case "H":
                    case "J":
                    case "K":
                    case "O":
                    case "R":
                    case "U":
                        toReturn = 1;
                        break;
                    default:
                        toReturn = 0.0f;
                        break;
                }
            }
            return toReturn;
        }
        /// <summary>
        /// pan is static, so every Player steps one shared value. growing, the direction of travel,
        /// belongs to each instance.
        /// </summary>
        static float pan = 0;
        bool growing = false;
        /// <summary>
        /// Moves pan by 0.1 per call and reverses once it passes ±0.9, so successive blips sweep
        /// across the stereo field and back, roughly between -1 and 1. Starting at 0 with growing
        /// false, it gives -0.1, -0.2 and so on down to the lower turn.
        /// </summary>
        float getPan()
        {
            if (pan > 0.9)
            {
                growing = false;
            }
            else if (pan < -0.9)
            {
                growing = true;
            }
            if (growing)
            {
                pan += 0.1f;
            }
            else
            {
                pan -= 0.1f;
            }
            return pan;
        }
        /// <summary>
        /// Pitch offset for the letter just revealed, in three bands: 0 for A I L M N Q S W Y, -0.1
        /// for F H J K O R U, and 0.1 for B C D E G P T V X Z. Other characters get 0. For "HI" the
        /// blips are -0.1 and then 0.
        /// </summary>
        float getPitch()
        {
            float toReturn = 0.0f;
            if (dialogueArray[dialogueIndex].Length >= letterPosition)
            {
                string c = dialogueArray[dialogueIndex].Substring(letterPosition - 1, 1);
                switch (c)
                {
                    case "A":
                    case "I":
                    case "L":
                    case "M":
                    case "N":
                    case "Q":
                    case "S":
                    case "W":
                    case "Y":
                        toReturn = 0;
                        break;
                    case "F":
                    case "H":
                    case "J":
                    case "K":
                    case "O":
                    case "R":
                    case "U":
                        toReturn = -0.1f;
                        break;
                    case "B":
                    case "C":
                    case "D":
                    case "E":
                    case "G":
                    case "P":
                    case "T":
                    case "V":
                    case "X":
                    case "Z":
                        toReturn = 0.1f;
                        break;
                    default:
                        toReturn = 0.0f;
                        break;
                }
            }
            return toReturn;
        }
        /// <summary>
        /// Toggles visibility and swaps white and red on each call. Update calls it every frame of
        /// the invincibility window and restores white and visible once the window ends.
        /// </summary>
        private void Flash()
        {
            Visible = !Visible;
            if (color == Color.White)
            {
                color = Color.Red;
            }
            else
            {
                color = Color.White;
            }
        }

        /// <summary>
        /// Draws the player, one heart per health point, and the dialogue box with the revealed
        /// part of the current page. In debug mode it also draws a red box over the carried enemy's
        /// hitbox.
        /// </summary>
        public override void Draw(SpriteBatch drawer)
        {
            base.Draw(drawer);
            // Hearts stack downward 20 px apart, starting 16 px below the viewport top, with one
            // column per player. x is viewport X + 300 - 18 × playerIndex, so player 1 is at +282
            // and player 2 at +264.
            for (int i = 0; i < health; i++)
            {
                drawer.Draw(texture, new Vector2(Camera.viewPort.X - (playerIndex*18) + 300, Camera.viewPort.Y + 16 + (i*20)),
                               heart.SourceRectangle,
                               heart.Color, heart.Rotation, heart.Origin, heart.Scale, heart.SpriteEffectsRef, heart.Layer);
            }
            if (talking && dialogueArray != null)
            {
                dialogueBox.Draw(drawer);
                // Substring(0, letterPosition) shows only the letters revealed so far.
                drawer.DrawString(font, dialogueArray[dialogueIndex].Substring(0, letterPosition), dialogueBox.Position + new Vector2(5, 5), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
            if (Global.debug)
            {
                if (carryingEnemy != null)
                {
                    drawer.Draw(texture, carryingEnemy.HitboxWorld(), Frame.getRectangle("143"), Color.Red, 0, Vector2.Zero, spriteEffects, layer);
                }
            }
        }

        /// <summary>
        /// Turns this frame's input into actions. During dialogue it only pages text. Otherwise,
        /// while no pickup is animating, it handles pickup, grab and throw, running, jumping and
        /// forced bounces, warps, climbing, walking with skid smoke, and starting a talk or a climb
        /// with Up. At the end it re-pins any held enemy. Nothing happens while input is locked.
        /// </summary>
        public void HandleInput(InputState input, PlayerIndex playerIndex)
        {
            if (lockedInput)
            {
                return;
            }
            // While talking, the player is frozen and drawn standing. The page list is rebuilt
            // from talkingTo.Dialogue on every call, after words are swapped to fit the chosen
            // characters.
            if (talking)
            {
                Velocity = Vector2.Zero;
                if (isQueen)
                {
                    SwitchAnimation(QUEEN_STANDING);
                }
                else
                {
                    SwitchAnimation(KING_STANDING);
                }
                string dialogueText = talkingTo.Dialogue;
                // Replacement order matters: " QUEEN " becomes " YOU " before " KING " becomes "
                // QUEEN ", otherwise the new QUEEN would also turn into YOU. So "THE KING WAITS"
                // reads "THE QUEEN WAITS", and "SAVE THE QUEEN NOW" reads "SAVE YOU NOW".
                if (playerSelection == PlayerSelection.Queen)
                {

                    dialogueText = dialogueText.Replace(" THE QUEEN ", " YOU ");
                    dialogueText = dialogueText.Replace(" QUEEN ", " YOU ");
                    dialogueText = dialogueText.Replace(" KING ", " QUEEN ");
                    dialogueText = dialogueText.Replace("QUEEN.", " YOU.");
                    dialogueText = dialogueText.Replace("KING.", " QUEEN.");
                    dialogueText = dialogueText.Replace("DISFIGURE THE QUEEN", "DISFIGURE THE KING");
                    dialogueText = dialogueText.Replace(" I BEG OF YOU.", " I BEG OF YOU, MY BELOVED.");
                }
                else if (playerSelection == PlayerSelection.KingAndQueen)
                {
                    // With both characters, " KING " expands to " KING AND QUEEN ". The Queen's
                    // copy first replaces " QUEEN " with " YOU ".
                    if (isQueen)
                    {
                        dialogueText = dialogueText.Replace(" QUEEN ", " YOU ");
                    }
                    dialogueText = dialogueText.Replace(" KING ", " KING AND QUEEN ");
                    dialogueText = dialogueText.Replace("KING.", "KING AND QUEEN.");
                }
                // The throw prompt text is swapped to the SQUARE name in every mode.
                dialogueText = dialogueText.Replace("PRESS 'X'", "PRESS 'SQUARE'");
                dialogueArray = Global.fitTextToTextbox(font, dialogueBox.SourceRectangle, new Vector2(2, 2), Vector2.One, dialogueText);
                // Holding throw reveals a letter every 16 ms instead of every 80, five times
                // faster.
                if (input.IsButtonDown(controllerBinding.getThrowButton(), playerIndex) ||
                            input.IsKeyDown(controllerBinding.getThrowKey(), playerIndex))
                {
                    Timers[(int)TimerNameType.TALKING_TIMER].MaxMilliseconds = 16;
                }
                else
                {
                    Timers[(int)TimerNameType.TALKING_TIMER].MaxMilliseconds = 80;
                }
                // A new throw press advances dialogue only once the current page is fully shown.
                // On the last page it ends the talk, and otherwise it moves to the next page. A
                // press mid-page does nothing beyond the warlock sound handling.
                if (input.IsNewButtonPress(controllerBinding.getThrowButton(), playerIndex) ||
                            input.IsNewKeyPress(controllerBinding.getThrowKey(), playerIndex))
                {
                    // When talking to the warlock, a press on the first page stops the current
                    // sound, and later presses start a looping track if it is not already playing.
                    if (talkingTo.Type == EntityType.WARLOCK)
                    {
                        if (dialogueIndex == 0)
                        {
                            ScreenManager.audioManager.StopSound(true, 0);
                        }
                        else
                        {
                            ScreenManager.audioManager.PlaySoundIfNotPlaying("2 - Game Start", true, 1);
                        }
                    }
                    if ((dialogueIndex + 1 >= dialogueArray.Count) && (letterPosition >= dialogueArray[dialogueIndex].Length))
                    {
                        // Ending a talk with the warlock reveals the level's blue tiles. The
                        // speaker is left on the last frame of a dying animation with no dialogue,
                        // so it cannot be talked to again. The buffalo demon is removed from the
                        // level instead.
                        if (talkingTo.Type == EntityType.WARLOCK)
                        {
                            Level.SetBlueTilesVisible(true);
                            talkingTo.SwitchAnimation("WarlockDyingFlesh");
                            talkingTo.CurrentAnimation.HoldLastFrame = true;
                            talkingTo.CurrentAnimation.Looped = false;
                            talkingTo.Dialogue = null;
                        }
                        else if (talkingTo.Type == EntityType.BUFFALO_DEMON)
                        {
                            talkingTo.CurrentAnimation.HoldLastFrame = true;
                            talkingTo.CurrentAnimation.Looped = false;
                            talkingTo.Dialogue = null;
                            Level.removeEvent(talkingTo);
                        }
                        talking = false;
                        talkingTo = null;
                        dialogueIndex = 0;
                        letterPosition = 0;
                    }
                    else if (letterPosition >= dialogueArray[dialogueIndex].Length)
                    {
                        letterPosition = 0;
                        dialogueIndex++;
                    }
                }
            }
            else
            {
                // All non-dialogue input is ignored while a pickup is animating.
                if (Timers[(int)TimerNameType.PICKUP_TIMER_NAME].CurrentMilliseconds <= 0)
                {
                    // On the ground, a new pickup press can do one of three things. It starts
                    // lifting a pickupAble enemy underfoot, by advancing the pickup timer 16 ms so
                    // Update takes over. It turns a carried enemy into a ridden one when
                    // Global.canGrab is set. Or it starts swinging a ridden enemy up.
                    if (isOnSomething || standOnEnemy != null)
                    {
                        if (input.IsNewButtonPress(controllerBinding.getPickupButton(), playerIndex) ||
                            input.IsNewKeyPress(controllerBinding.getPickupKey(), playerIndex))
                        {
                            if (standOnEnemy != null && carryingEnemy == null && standOnEnemy.pickupAble)
                            {
                                updateTimer(TimerNameType.PICKUP_TIMER_NAME, 16);
                            }
                            else if (carryingEnemy != null && Global.canGrab)
                            {
                                grabEnemy();
                            }
                            else if (grabbingEnemy != null)
                            {
                                updateTimer(TimerNameType.PICKUP_TIMER_NAME, 16);
                            }
                        }
                    }
                    // In the air, the same press switches between carrying and riding at once,
                    // with no pickup animation. Without a pickup press, throw either throws a
                    // carried enemy or releases a ridden one.
                    if (input.IsNewButtonPress(controllerBinding.getPickupButton(), playerIndex) ||
                            input.IsNewKeyPress(controllerBinding.getPickupKey(), playerIndex))
                    {
                        if (!isOnSomething && standOnEnemy == null)
                        {
                            if (carryingEnemy != null && Global.canGrab)
                            {
                                grabEnemy();
                            }
                            else if (grabbingEnemy != null)
                            {
                                switchToCarrying();
                            }
                        }
                    }
                    else
                    {
                        if (carryingEnemy != null)
                        {
                            if (input.IsNewButtonPress(controllerBinding.getThrowButton(), playerIndex) ||
                                input.IsNewKeyPress(controllerBinding.getThrowKey(), playerIndex))
                            {
                                ThrowEnemy();
                            }
                        }
                        else if (grabbingEnemy != null)
                        {
                            if (input.IsNewButtonPress(controllerBinding.getThrowButton(), playerIndex) ||
                                input.IsNewKeyPress(controllerBinding.getThrowKey(), playerIndex))
                            {
                                ReleaseEnemy();
                            }
                        }
                    }
                    // Holding pickup runs. Running can start only on the ground but continues in
                    // the air while held. Each call, walkSpeed moves by SmoothStep at amount 0.1,
                    // which covers 2.8% of the gap: from 50 toward 100 it becomes 51.4, truncated
                    // to 51. Running drag applies until release.
                    if ((isOnSomething || isRunning) &&
                        (input.IsButtonDown(controllerBinding.getPickupButton(), playerIndex) ||
                         input.IsKeyDown(controllerBinding.getPickupKey(), playerIndex)))
                    {
                        isRunning = true;
                        walkSpeed = (int) MathHelper.SmoothStep(walkSpeed, Global.runSpeed, 0.1f);
                        drag.X = Global.dragXRunning;
                    }
                    else
                    {
                        isRunning = false;
                        walkSpeed = Global.walkSpeed;
                        drag.X = Global.dragX;
                    }

                    if (lastTilePosition != Level.convertPositionToTilePosition(position))
                    {
                        canWarp = true;
                    }
                    lastTilePosition = Level.convertPositionToTilePosition(position);

                    // A jump proceeds while canJump or climbing holds and the button is held or a
                    // forced bounce is active. Jumping ends any climb. The jump sound plays only
                    // while the jump timer is still at 0, on the first step of each jump.
                    if ((canJump || climbing) &&
                        ((input.IsButtonDown(controllerBinding.getJumpButton(), playerIndex) ||
                          input.IsKeyDown(controllerBinding.getJumpKey(), playerIndex)) || forceJump))
                    {
                        if (climbing)
                        {
                            climbing = false;
                            RenderOffset = Vector2.Zero;
                        }
                        if (millisecondsComplete(TimerNameType.JUMP_TIMER_NAME) == 0)
                        {
                            ScreenManager.audioManager.PlaySound("JumpRemix 4");
                        }
                        // The jump timer advances by a fixed 16 per call, not by elapsed time.
                        updateTimer(TimerNameType.JUMP_TIMER_NAME, 16);
                        // A forced bounce adds jumpSpeed against gravity on each call. When moving
                        // faster than the walking maximum, it adds Global.runningJumpSpeed upward
                        // instead. This continues until the 500 ms forced-jump timer completes at
                        // 16 per call.
                        if (forceJump)
                        {
                            updateTimer(TimerNameType.FORCED_JUMP_TIMER_NAME, 16);
                            isOnSomething = false;
                            if (Math.Abs(velocity.X) <= Global.maxVelocityX)
                            {
                                if (acceleration.Y >= 0)
                                {
                                    velocity.Y -= jumpSpeed;
                                }
                                else
                                {
                                    velocity.Y += jumpSpeed;
                                }
                            }
                            else
                            {
                                velocity.Y -= Global.runningJumpSpeed; // jump higher
                            }
                            if (isTimerDone(TimerNameType.FORCED_JUMP_TIMER_NAME))
                            {
                                resetTimer(TimerNameType.FORCED_JUMP_TIMER_NAME);
                                forceJump = false;
                            }
                        }
                        else if (!isTimerDone(TimerNameType.JUMP_TIMER_NAME) &&
                            (velocity.Y <= 0 || velocity.Y >= 0
                            || standOnEnemy != null)) // while jump button is held
                        {
                            // A held jump keeps adding jumpSpeed against gravity until the 96 ms
                            // jump timer runs out. Jumping off an enemy also clears standOnEnemy,
                            // lifts the player 3 px and zeroes vertical speed before the first
                            // impulse.
                            isOnSomething = false;
                            if (standOnEnemy != null)
                            {
                                standOnEnemy = null;
                                position = new Vector2(position.X, position.Y - 3);
                                velocity = new Vector2(velocity.X, 0);
                            }
                            if (acceleration.Y >= 0)
                            {
                                velocity.Y -= jumpSpeed;
                            }
                            else if (acceleration.Y <= 0)
                            {
                                velocity.Y += jumpSpeed;
                            }
                        }
                    }
                    else
                    {
                        // Releasing jump disables jumping until the next landing and rewinds the
                        // jump timer.
                        canJump = false;
                        resetTimer(TimerNameType.JUMP_TIMER_NAME);
                    }
                    // Up at a warp starts the stage switch when the player is on the ground,
                    // empty-handed and the door is not hidden. The method then returns at once,
                    // skipping the rest of input and the held-enemy re-pinning.
                    if (isOnSomething && warpAvailable != null && !Level.hideDoor && carryingEnemy == null &&
                        grabbingEnemy == null)
                    {
                        if (input.IsButtonDown(controllerBinding.getUpButton2(), playerIndex) ||
                            input.IsButtonDown(controllerBinding.getUpButton(), playerIndex) ||
                            input.IsKeyDown(controllerBinding.getUpKey(), playerIndex))
                        {
                            ScreenManager.audioManager.StopAllSounds();
                            Level.TurnOffLevelSounds = true;
                            ScreenManager.audioManager.PlaySound("Sitar_Transition");
                            switchingStage = true;
                            tempWarpAvailable = new WarpLocation(warpAvailable.LevelName, warpAvailable.Tileposition);
                            velocity = Vector2.Zero;
                            PreviousVelocity = Vector2.Zero;
                            desiredPosition = position;
                            moving = false;
                            remainderVelocity = Vector2.Zero;
                            return;
                        }
                    }
                    // While climbing, Up and Down move the player 1 px per call and tick the climb
                    // sound. Left and right are ignored.
                    if (climbing)
                    {
                        if (input.IsButtonDown(controllerBinding.getUpButton(), playerIndex) ||
                            input.IsButtonDown(controllerBinding.getUpButton2(), playerIndex) ||
                            input.IsKeyDown(controllerBinding.getUpKey(), playerIndex))
                        {
                            position = new Vector2(position.X, position.Y - 1);
                            desiredPosition = new Vector2(position.X, position.Y - 1);
                            HandleClimbSound();
                        }
                        else if (input.IsButtonDown(controllerBinding.getDownButton(), playerIndex) ||
                                 input.IsButtonDown(controllerBinding.getDownButton2(), playerIndex) ||
                                 input.IsKeyDown(controllerBinding.getDownKey(), playerIndex))
                        {
                            HandleClimbSound();
                            position = new Vector2(position.X, position.Y + 1);
                            desiredPosition = new Vector2(position.X, position.Y + 1);
                        }
                    }
                    else
                    {
                        // Pressing left while still moving right throws one skid smoke puff
                        // drifting right. It appears 20 px right of the hitbox's left edge, at the
                        // feet, or at the head under inverted gravity.
                        if (input.LeftThumbstickX(playerIndex) < -0.4 ||
                        input.IsButtonDown(controllerBinding.getLeftButton2(), playerIndex) ||
                        input.IsKeyDown(controllerBinding.getLeftKey(), playerIndex))
                        {
                            if (velocity.X > 0)
                            {
                                Rectangle r = HitboxWorld();
                                for (int i = 0; i < 1; i++)
                                {
                                    if (acceleration.Y > 0)
                                    {
                                        Event e = Level.spawnEvent(new Vector2(r.X + 20 + (i*6), r.Bottom - Level.rand.Next(3, 7)), EntityType.SMOKE);
                                        e.Acceleration = new Vector2(Level.rand.Next(40, 70), Level.rand.Next(4, 8));
                                    }
                                    else
                                    {
                                        Event e = Level.spawnEvent(new Vector2(r.X + 20 + (i*6), r.Top - Level.rand.Next(1, 5)), EntityType.SMOKE);
                                        e.Acceleration = new Vector2(Level.rand.Next(40, 70), Level.rand.Next(4, 8));
                                    }
                                    ScreenManager.audioManager.PlaySound("SmokeSpawn 1", 0.2f, 1f, 0f, false);
                                }
                            }
                            // Then walkSpeed is subtracted from velocity.X. On an enemy, the
                            // player is also snapped onto its top and moved 1 extra px, or 2 when
                            // the enemy's MaxVelocity.X is 0.
                            velocity.X -= walkSpeed;
                            if (standOnEnemy != null)
                            {
                                if (carryingEnemy == null)
                                {
                                    if (isQueen)
                                    {
                                        // Snap onto the enemy: with the enemy at Y 200, a hitbox
                                        // 23 high and offset 9, the player goes to Y 168, which
                                        // puts the hitbox bottom at 200.
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                    else
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                }
                                else
                                {
                                    if (isQueen)
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                    else
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                }
                                int moveFaster = (standOnEnemy.MaxVelocity.X == 0) ? 2 : 1;
                                position = new Vector2(position.X - moveFaster, position.Y);
                                desiredPosition = position;
                            }
                            facing = Facing.left;
                            moving = true;
                        }
                        else if (input.LeftThumbstickX(playerIndex) > 0.4 ||
                        input.IsButtonDown(controllerBinding.getRightButton2(), playerIndex) ||
                        input.IsKeyDown(controllerBinding.getRightKey(), playerIndex))
                        {
                            // Mirror of the left-press skid: one puff 10 px left of the hitbox,
                            // drifting left.
                            if (velocity.X < 0)
                            {
                                Rectangle r = HitboxWorld();
                                for (int i = 0; i < 1; i++)
                                {
                                    if (acceleration.Y > 0)
                                    {
                                        Event e = Level.spawnEvent(new Vector2(r.X - 10 + (i*6), r.Bottom - Level.rand.Next(3, 7)), EntityType.SMOKE);
                                        e.Acceleration = new Vector2(Level.rand.Next(-70, -40), Level.rand.Next(4, 8));
                                    }
                                    else
                                    {
                                        Event e = Level.spawnEvent(new Vector2(r.X - 10 + (i*6), r.Top - Level.rand.Next(1, 4)), EntityType.SMOKE);
                                        e.Acceleration = new Vector2(Level.rand.Next(-70, -40), Level.rand.Next(4, 8));
                                    }
                                    ScreenManager.audioManager.PlaySound("SmokeSpawn 1", 0.2f, 1f, 0f, false);
                                }

                            }
                            velocity.X += walkSpeed;
                            if (standOnEnemy != null)
                            {
                                if (carryingEnemy == null)
                                {
                                    if (isQueen)
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                    else
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                }
                                else
                                {
                                    if (isQueen)
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                    else
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                }
                                int moveFaster = (standOnEnemy.MaxVelocity.X == 0) ? 2 : 1;
                                position = new Vector2(position.X + moveFaster, position.Y);
                                desiredPosition = position;
                            }
                            facing = Facing.right;
                            moving = true;
                        }
                        else
                        {
                            // No direction held. On an enemy, the player stays snapped to its top.
                            // Elsewhere velocity.X is halved on each call unless on ice, so 80
                            // falls to 40, 20, 10.
                            if (standOnEnemy != null)
                            {
                                if (carryingEnemy == null && grabbingEnemy == null)
                                {
                                    if (isQueen)
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                    else
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                }
                                else
                                {
                                    if (isQueen)
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                    else
                                    {
                                        position.Y = standOnEnemy.Position.Y - hitbox.Height - hitboxOffset.Y;
                                    }
                                }
                            }
                            else
                            {
                                if (!onIce)
                                {
                                    velocity.X /= 2;
                                }
                            }
                            moving = false;
                        }
                        // Up with empty hands can do two things. It starts a talk with an
                        // overlapping event that has dialogue, if the player is on the ground. It
                        // also latches onto a vine tile at the hitbox centre.
                        if (carryingEnemy == null && grabbingEnemy == null)
                        {
                            if (input.IsButtonDown(controllerBinding.getUpButton(), playerIndex) ||
                                input.IsButtonDown(controllerBinding.getUpButton2(), playerIndex) ||
                                input.IsKeyDown(controllerBinding.getUpKey(), playerIndex))
                            {
                                Event talkEvent = Level.getEventAtPosition(HitboxWorld());
                                if (talkEvent != null)
                                {
                                    if (talkEvent.Dialogue != null && isOnSomething)
                                    {
                                        talking = true;
                                        talkingTo = talkEvent;
                                    }
                                }
                                Vector2 pos = Level.convertPositionToTilePosition(new Vector2(HitboxWorld().Center.X,
                                                                                              HitboxWorld().Center.Y));
                                Entity t = Level.getTile((int)pos.X, (int)pos.Y);
                                if (t != null)
                                {
                                    if (t.Type == EntityType.VINE_MIDDLE || t.Type == EntityType.VINE_BOTTOM)
                                    {
                                        if (!climbing)
                                        {
                                            if (isQueen)
                                            {
                                                SwitchAnimation(QUEEN_CLIMB1);
                                            }
                                            else
                                            {
                                                SwitchAnimation(KING_CLIMB1);
                                            }
                                        }
                                        // Snap to the vine's centre, which is its X plus half its
                                        // source width. A vine at X 64 that is 16 wide has centre
                                        // 72. A hitbox at X 60 that is 16 wide has centre 68, so
                                        // both positions move 4 px right.
                                        climbing = true;
                                        facing = Facing.right;
                                        velocity = Vector2.Zero;
                                        int vineCenter = (int)t.Position.X + (t.CurrentAnimation.SourceRectangle.Width / 2);
                                        int playerCenter = HitboxWorld().X + (HitboxWorld().Width / 2);
                                        if (vineCenter > playerCenter)
                                        {
                                            desiredPosition = new Vector2(desiredPosition.X + (vineCenter - playerCenter), desiredPosition.Y);
                                            Position = new Vector2(Position.X + (vineCenter - playerCenter), Position.Y);
                                        }
                                        else
                                        {
                                            desiredPosition = new Vector2(desiredPosition.X - (playerCenter - vineCenter), desiredPosition.Y);
                                            Position = new Vector2(Position.X - (playerCenter - vineCenter), Position.Y);
                                        }
                                        t.VineWiggling = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Re-pins any held enemy after input may have moved the player, using the same
            // placement as Update.
            if (carryingEnemy != null)
            {
                syncCarryingEnemyPosition();
                carryingEnemy.DesiredPosition = carryingEnemy.Position;
            }
            else if (grabbingEnemy != null)
            {
                int offset = hitbox.Center.X + (int)(grabbingEnemy.hitbox.Center.X * grabbingEnemy.Scale.X / 2) * -1;
                grabbingEnemy.Position = new Vector2(HitboxWorld().X + offset, HitboxWorld().Bottom - grabbingEnemy.HitboxWorld().Height);
                grabbingEnemy.DesiredPosition = grabbingEnemy.Position;
            }
        }

        /// <summary>
        /// Plays the climbing sound once per 80 ms of climbing. The timer is counted at a fixed 16
        /// per call, so the sound plays about every fifth step.
        /// </summary>
        private void HandleClimbSound()
        {
            updateTimer(TimerNameType.CLIMB_TIMER_NAME, 16);
            if (isTimerDone(TimerNameType.CLIMB_TIMER_NAME))
            {
                resetTimer(TimerNameType.CLIMB_TIMER_NAME);
                ScreenManager.audioManager.PlaySound("climb 2", 0.5f);
            }
        }

        /// <summary>
        /// Swings the ridden enemy up to carrying. The hitbox keeps its extended size, and only
        /// RenderOffset moves the sprite down by the enemy's height. Taking a gravity flipper this
        /// way also starts its short invincibility.
        /// </summary>
        private void switchToCarrying()
        {
            carryingEnemy = grabbingEnemy;
            grabbingEnemy = null;
            carryingEnemy.notifyPickup(this);
            RenderOffset = new Vector2(0, carryingEnemy.HitboxWorld().Height);
            isOnSomething = false;
            if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
            {
                ScreenManager.audioManager.PlaySound("GravityFlip 1");
                resetTimer(TimerNameType.INVINCIBLE_GRAV_FLIP_TIMER);
            }
        }

        /// <summary>
        /// Lets go of a ridden enemy. In the air, or when a gravity flipper is falling faster than
        /// 260, the player bounces off and the enemy stays airborne; otherwise the player stands on
        /// it. For the King, whose riding box is 23 plus the enemy height, shrinking back to 23
        /// puts the box bottom on the enemy's top.
        /// </summary>
        public void ReleaseEnemy()
        {
            if (grabbingEnemy != null)
            {
                if ((!isOnSomething) ||
                    (grabbingEnemy.Type == EntityType.GRAVITY_FLIPPER && velocity.Y > 260))
                {
                    velocity.Y = 0;
                    resetTimer(TimerNameType.JUMP_TIMER_NAME);
                    velocity.Y -= jumpSpeed;
                    forceJump = true;
                    grabbingEnemy.IsOnSomething = false;
                }
                else
                {
                    standOnEnemy = grabbingEnemy;
                    grabbingEnemy.checkForPitsNoSnapCheck();
                }

                grabbingEnemy.notifyNotGrabbed(this);
                // The enemy is nudged 4 px left as it is released.
                grabbingEnemy.Position = grabbingEnemy.Position + new Vector2(-4, 0);
                grabbingEnemy.DesiredPosition = grabbingEnemy.Position;
                grabbingEnemy = null;
                RenderOffset = Vector2.Zero;
                resetBoundingRectangle();
            }
        }

        /// <summary>
        /// Takes an event into carrying only when it is pickupAble, both hands are empty and the
        /// throw safety window has passed. The player rises by the enemy's height while the hitbox
        /// grows by the same amount, so the feet stay put. A 16 by 23 King box catching a 16 by 16
        /// enemy becomes 16 by 39 with the same bottom, and RenderOffset draws the body 16 px
        /// lower.
        /// </summary>
        public void catchEnemy(Event enemy)
        {
            if (enemy.pickupAble)
            {
                if (carryingEnemy == null)
                {
                    if (grabbingEnemy == null)
                    {
                        if (isTimerDone(TimerNameType.THROW_SAFETY_TIMER))
                        {
                            carryingEnemy = enemy;
                            grabbingEnemy = null;
                            carryingEnemy.notifyPickup(this);
                            position = new Vector2(position.X, position.Y - (carryingEnemy.HitboxWorld().Height));
                            desiredPosition = position;
                            if (isQueen)
                            {

                                hitbox = new Rectangle(0, 0, carryingEnemy.HitboxWorld().Width,
                                           hitbox.Height + carryingEnemy.HitboxWorld().Height);
                            }
                            else
                            {

                                hitbox = new Rectangle(0, 0, carryingEnemy.HitboxWorld().Width,
                                           hitbox.Height + carryingEnemy.HitboxWorld().Height);
                            }
                            RenderOffset = new Vector2(0, carryingEnemy.HitboxWorld().Height);
                            if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                            {
                                ScreenManager.audioManager.PlaySound("GravityFlip 1");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completes a pickup started from HandleInput. The enemy underfoot becomes the carried
        /// one, with the same rise-and-grow as catchEnemy, except that enemies with Scale.X other
        /// than 1 give a hitbox 4 px narrower than their own. If nothing pickupAble is underfoot,
        /// the pickup is cancelled: the timer is rewound and the hitbox restored.
        /// </summary>
        public void pickupEnemy()
        {
            if (standOnEnemy != null && standOnEnemy.pickupAble)
            {
                carryingEnemy = standOnEnemy;
                standOnEnemy = null;
                grabbingEnemy = null;
                carryingEnemy.notifyPickup(this);
                if (isQueen)
                {
                    position = new Vector2(position.X, position.Y - (carryingEnemy.HitboxWorld().Height));
                }
                else
                {
                    position = new Vector2(position.X, position.Y - (carryingEnemy.HitboxWorld().Height));
                }
                RenderOffset = new Vector2(0, carryingEnemy.HitboxWorld().Height);
                if (!isQueen)
                {
                    if (carryingEnemy.Scale.X == 1)
                    {
                        hitbox = new Rectangle(0, 0, carryingEnemy.HitboxWorld().Width,
                                       hitbox.Height + carryingEnemy.HitboxWorld().Height);
                    }
                    else
                    {
                        hitbox = new Rectangle(0, 0, carryingEnemy.HitboxWorld().Width - 4,
                                       hitbox.Height + carryingEnemy.HitboxWorld().Height);
                    }
                }
                else
                {
                    if (carryingEnemy.Scale.X == 1)
                    {
                        hitbox = new Rectangle(0, 0, carryingEnemy.HitboxWorld().Width,
                                       hitbox.Height + carryingEnemy.HitboxWorld().Height);
                    }
                    else
                    {
                        hitbox = new Rectangle(0, 0, carryingEnemy.HitboxWorld().Width - 4,
                                       hitbox.Height + carryingEnemy.HitboxWorld().Height);
                    }
                }
                isOnSomething = false;
                if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                {
                    ScreenManager.audioManager.PlaySound("GravityFlip 1");
                    resetTimer(TimerNameType.INVINCIBLE_GRAV_FLIP_TIMER);
                    isOnSomething = false;
                }
                else
                {
                    ScreenManager.audioManager.PlaySound("Pickup 2", 0.8f, 0, 0, false);
                }
            }
            else
            {
                resetTimer(TimerNameType.PICKUP_TIMER_NAME);
                resetBoundingRectangle();
            }
        }

        /// <summary>
        /// Starts riding the given enemy from directly above it and clears the other two slots. The
        /// player rises by the enemy's height and the hitbox grows to cover both. The Queen's box
        /// is 2 px shorter and her sprite is drawn 6 px lower.
        /// </summary>
        public void grabEnemyUnderneath(Event enemy)
        {
            grabbingEnemy = enemy;
            carryingEnemy = null;
            standOnEnemy = null;
            grabbingEnemy.notifyGrabbed(this);
            if (isQueen)
            {
                position = new Vector2(position.X, position.Y - (enemy.HitboxWorld().Height));

            }
            else
            {
                position = new Vector2(position.X, position.Y - (enemy.HitboxWorld().Height));

            }
            if (!isQueen)
            {
                if (enemy.Scale.X == 1)
                {
                    hitbox = new Rectangle(0, 0, enemy.HitboxWorld().Width,
                                   hitbox.Height + enemy.HitboxWorld().Height);
                }
                else
                {
                    hitbox = new Rectangle(0, 0, enemy.HitboxWorld().Width - 4,
                                   hitbox.Height + enemy.HitboxWorld().Height);
                }
            }
            else
            {
                if (enemy.Scale.X == 1)
                {
                    hitbox = new Rectangle(0, 0, enemy.HitboxWorld().Width,
                                   hitbox.Height - 2 + enemy.HitboxWorld().Height);
                }
                else
                {
                    hitbox = new Rectangle(0, 0, enemy.HitboxWorld().Width - 4,
                                   hitbox.Height - 2 + enemy.HitboxWorld().Height);
                }
            }
            isOnSomething = false;
            if (isQueen)
            {
                RenderOffset = new Vector2(0, 6);

            }
            else
            {
                RenderOffset = new Vector2(0, 0);
            }
            if (grabbingEnemy.Type == EntityType.GRAVITY_FLIPPER)
            {
                ScreenManager.audioManager.PlaySound("GravityFlip 1");
            }
        }

        /// <summary>
        /// Turns a carried enemy into a ridden one without changing the hitbox. The enemy moves
        /// from the top to the bottom of the same box the next time Update or HandleInput places
        /// it.
        /// </summary>
        public void grabEnemy()
        {
            if (carryingEnemy != null)
            {
                if (grabbingEnemy == null)
                {
                    grabbingEnemy = carryingEnemy;
                    carryingEnemy = null;
                    grabbingEnemy.notifyGrabbed(this);
                    if (isQueen)
                    {
                        RenderOffset = new Vector2(0, 4);

                    }
                    else
                    {
                        RenderOffset = new Vector2(0, 0);
                    }
                    if (grabbingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                    {
                        ScreenManager.audioManager.PlaySound("GravityFlip 1");
                    }
                }
            }
        }

        /// <summary>
        /// Throws the carried enemy forward if there is room. The tile beside the player in the
        /// facing direction and the one below it must both be missing, inactive, passable or
        /// platform. The throw is also allowed when the player is above the top of the level, and
        /// always for a gravity flipper. A blocked throw does nothing.
        /// </summary>
        public void ThrowEnemy()
        {
            bool enoughSpace = false;
            if (carryingEnemy != null)
            {
                Vector2 tilePosition = Level.convertPositionToTilePosition(HitboxWorld());
                Entity leftTile = Level.getTile((int)tilePosition.X - 1, (int)tilePosition.Y);
                Entity rightTile = Level.getTile((int)tilePosition.X + 1, (int)tilePosition.Y);
                Entity leftTileBelow = Level.getTile((int)tilePosition.X - 1, (int)tilePosition.Y + 1);
                Entity rightTileBelow = Level.getTile((int)tilePosition.X + 1, (int)tilePosition.Y + 1);
                if (tilePosition.Y < 0)
                {
                    enoughSpace = true;
                }
                else
                {
                    if ((facing == Facing.right) && ((rightTile == null)
                        || (!rightTile.Active) || (rightTile.CollisionType == CollisionType.Passable)
                        || (rightTile.CollisionType == CollisionType.Platform))
                        && ((rightTileBelow == null) || (!rightTileBelow.Active)
                            || (rightTileBelow.CollisionType == CollisionType.Passable)
                            || (rightTileBelow.CollisionType == CollisionType.Platform)))
                    {
                        enoughSpace = true;
                    }
                    else if ((facing == Facing.left) && ((leftTile == null) || (!leftTile.Active)
                        || (leftTile.CollisionType == CollisionType.Passable)
                        || (leftTile.CollisionType == CollisionType.Platform))
                        && ((leftTileBelow == null) || (!leftTileBelow.Active)
                            || (leftTileBelow.CollisionType == CollisionType.Passable)
                            || (leftTileBelow.CollisionType == CollisionType.Platform)))
                    {
                        enoughSpace = true;
                    }
                    else if (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER)
                    {
                        enoughSpace = true;
                    }
                }

                if (enoughSpace)
                {
                    // The throw safety timer starts, so catchEnemy will not take the enemy back
                    // within the next 64 ms.
                    resetTimer(TimerNameType.THROW_SAFETY_TIMER);
                    carryingEnemy.notifyThrown(this);
                    if (carryingEnemy.Type != EntityType.GRAVITY_FLIPPER)
                    {
                        // A non-flipper enemy starts at the player's current position, the top of
                        // the combined box, before the player drops back down by the enemy's
                        // height.
                        carryingEnemy.Position = position;
                    }
                    resetBoundingRectangle();
                    if (isQueen)
                    {
                        position = new Vector2(position.X, position.Y + (carryingEnemy.HitboxWorld().Height));
                    }
                    else
                    {
                        position = new Vector2(position.X, position.Y + (carryingEnemy.HitboxWorld().Height));
                    }
                    desiredPosition = position;
                    carryingEnemy.Facing = facing;
                    Rectangle r = carryingEnemy.HitboxWorld();
                    // The thrown enemy moves at 35 in the facing direction, with a RotateAmount of
                    // 10 degrees whose sign matches the direction.
                    if (facing == Facing.right)
                    {
                        carryingEnemy.Velocity = new Vector2(35, 0);
                        carryingEnemy.RotateAmount = MathHelper.ToRadians(10f);
                    }
                    else
                    {
                        carryingEnemy.Velocity = new Vector2(-35, 0);
                        carryingEnemy.RotateAmount = MathHelper.ToRadians(-10f);
                    }
                    RenderOffset = new Vector2(0, 0);
                    carryingEnemy = null;
                    ScreenManager.audioManager.PlaySound("ThrowingNew 2");
                }
            }
        }

        /// <summary>
        /// Restores the empty-handed hitbox: 16 by 23 for the King and 16 by 27 for the Queen,
        /// offset 8 px right and 9 px down from Position. For a King at (100, 50), the world box
        /// starts at (108, 59) and its bottom is at 82.
        /// </summary>
        public void resetBoundingRectangle()
        {
            if (isQueen)
            {
                hitbox = new Rectangle(0, 0, 16, 27);
                hitboxOffset = new Vector2(8, 9);

            }
            else
            {
                hitbox = new Rectangle(0, 0, 16, 23);
                hitboxOffset = new Vector2(8, 9);
            }
            RenderOffset = new Vector2(0, 0);
        }

        public int Health
        {
            get
            {
                return health;
            }
            set
            {
                health = value;
            }
        }

        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
            }
        }

        /// <summary>
        /// Consumes a heart event: removes it from the level and adds a point, up to a maximum of
        /// 3. The sound plays even at full health.
        /// </summary>
        internal void AddHealth(Event target)
        {
            Level.removeEvent(target);
            if (health < 3)
            {
                health++;
            }
            ScreenManager.audioManager.PlaySound("Heart 1");
        }

        /// <summary>
        /// Consumes a damaging event and costs a point unless a stage switch is running. Unlike
        /// ProcessDamage it ignores invincibility, but it restarts the invincibility timer in every
        /// case.
        /// </summary>
        internal void LoseHealth(Event target)
        {
            Level.removeEvent(target);
            if (!switchingStage)
            {

                health--;
                ScreenManager.audioManager.PlaySound("DamageNew 1");
            }
            resetTimer(TimerNameType.HIT_INVINCIBLE_TIMER);
        }

        /// <summary>
        /// Also sets the heart column Draw uses for this player.
        /// </summary>
        public int PlayerIndex
        {
            get
            {
                return playerIndex;
            }
            set
            {
                playerIndex = value;
            }
        }

        /// <summary>
        /// Set by lockInput during a stage switch, and cleared by Activate and when the switch
        /// completes. HandleInput returns at once while it is set.
        /// </summary>
        bool lockedInput = false;
        internal void lockInput()
        {
            lockedInput = true;
        }

        /// <summary>
        /// Splashes a shallow water tile under the feet as the player enters it: while airborne,
        /// falling at 50 or faster, or upside down with a gravity flipper. Holding an ice-type
        /// enemy skips the check entirely.
        /// </summary>
        public override void testForWater1Collision()
        {
            if (carryingEnemy != null && carryingEnemy.Type == EntityType.ICE_DUDE)
            {
                return;
            }
            if (grabbingEnemy != null && grabbingEnemy.Type == EntityType.ICE_DUDE)
            {
                return;
            }
            if (!isOnSomething || velocity.Y >= 50 || 
                (carryingEnemy != null && (carryingEnemy.Type == EntityType.GRAVITY_FLIPPER && acceleration.Y < 0)))
            {
                Vector2 v = Level.convertPositionToTilePosition(new Vector2(HitboxWorld().Center.X,
                       HitboxWorld().Bottom - 4));

                Entity t = Level.getTile((int)v.X, (int)v.Y);

                if (t != null)
                {
                    if (t.Type == EntityType.WATER1)
                    {
                        // Only a tile still showing the animation named after its type number
                        // switches to the splash. The splash holds its last frame, so the same
                        // tile does not splash again while it keeps that animation.
                        if (t.CurrentAnimation.Name == ((int)EntityType.WATER1).ToString())
                        {
                            t.SwitchAnimation(AnimationName.WaterSplashing);
                            t.RenderOffset = new Vector2(0, -32);
                            t.CurrentAnimation.Looped = false;
                            t.CurrentAnimation.HoldLastFrame = true;
                            ScreenManager.audioManager.PlaySound("WaterSplash 4");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// World hitbox at desiredPosition. All three branches build the same rectangle, so
        /// flipping the sprite does not move the box. Coordinates are rounded to whole pixels
        /// before the integer offset is added.
        /// </summary>
        public override Rectangle DesiredHitboxWorld()
        {
            if (spriteEffects == SpriteEffects.None)
            {
                return new Rectangle((int)Math.Round(desiredPosition.X, 0) + (int)hitboxOffset.X,
                    (int)Math.Round(desiredPosition.Y, 0) + (int)hitboxOffset.Y, hitbox.Width, hitbox.Height);
            }
            else if (spriteEffects == SpriteEffects.FlipHorizontally)
            {
                return new Rectangle((int)Math.Round(desiredPosition.X, 0) + (int)hitboxOffset.X,
                    (int)Math.Round(desiredPosition.Y, 0) + (int)hitboxOffset.Y, hitbox.Width, hitbox.Height);
            }
            else
            {
                return new Rectangle((int)Math.Round(desiredPosition.X, 0) + (int)hitboxOffset.X,
                    (int)Math.Round(desiredPosition.Y, 0) + (int)hitboxOffset.Y, hitbox.Width, hitbox.Height);
            }
        }

        /// <summary>
        /// World hitbox at the current position, with the same size and offset as
        /// DesiredHitboxWorld. The first two branches round after adding the offset and the last
        /// rounds before. With the whole-pixel offsets set by resetBoundingRectangle, the results
        /// agree.
        /// </summary>
        public override Rectangle HitboxWorld()
        {
            
            if (spriteEffects == SpriteEffects.None)
            {
                return new Rectangle(Convert.ToInt32(Position.X + hitboxOffset.X),
                    Convert.ToInt32(Position.Y + hitboxOffset.Y), hitbox.Width, hitbox.Height);
            }
            else if (spriteEffects == SpriteEffects.FlipHorizontally)
            {
                return new Rectangle(Convert.ToInt32(Position.X + hitboxOffset.X),
                    Convert.ToInt32(Position.Y + hitboxOffset.Y), hitbox.Width, hitbox.Height);
            }
            else
            {
                return new Rectangle((int)Math.Round(Position.X, 0) + (int)hitboxOffset.X,
                    (int)Math.Round(Position.Y, 0) + (int)hitboxOffset.Y, hitbox.Width, hitbox.Height);
            }
        }

        #endregion
    }
}
