/*
 * Runs every non-tile object of a level as one of four kinds, chosen from its type in Activate.
 * Passable objects stay where they are. Effects drift and remove themselves. Petals grow toward a
 * target scale. Enemies walk, turn at walls and fall under gravity. An enemy also has a grab state
 * that the player changes through the notify methods: held still when picked up or grabbed, flying
 * level when thrown, coming back after a first wall, and falling again through drop after a second
 * wall or when its timer ends. Update does the kind's own step, then the base physics step, and
 * then records how far the event moved. Activate resets every field, so a pooled event keeps
 * nothing from its last use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Physics;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    /// <summary>
    /// Anything a map or the game places in a level besides tiles: enemies, people, coins,
    /// hearts, warp and talk zones, and short-lived effects. What it does follows from its type.
    /// </summary>
    public class Event : PhysicsEntity, IComparable<Event>
    {
        /// <summary>
        /// Speed of a thrown enemy, in pixels a second, and how long it flies before it drops.
        /// </summary>
        private const float THROWN_SPEED = 240;
        /// <summary>
        /// Given to the life timer when the enemy is thrown. Counting both flight directions, it
        /// travels about 480 pixels at 240 a second before it drops.
        /// </summary>
        private const ushort THROWN_MILLISECONDS = 2000;
        /// <summary>
        /// Life of an effect such as smoke before it removes itself.
        /// </summary>
        private const ushort EFFECT_MILLISECONDS = 500;
        /// <summary>
        /// Share of the remaining distance a lerping enemy covers each update. From 100 pixels away
        /// it moves 20, then 16, then 12.8, and so on until it is less than 1 pixel away.
        /// </summary>
        private const float LERP_AMOUNT = 0.2f;

        /// <summary>
        /// Decides which branch of Update runs. Activate chooses it once from the type.
        /// </summary>
        private enum EventKind
        {
            Enemy,
            Passable,
            Effect,
            Petal
        }

        public EnemyState enemyState;
        private EventKind kind;
        /// <summary>
        /// NotGrabbedPickedUpThrownRebouding is the free state, in which none of the other states
        /// apply.
        /// </summary>
        private PickupGrabState grabState;
        private bool canBePickedUp;
        private string dialogue;
        private bool startTile;
        private bool endTile;
        private WarpLocation warpLocation;
        /// <summary>
        /// Scale a petal grows toward. Activate resets it to One.
        /// </summary>
        private Vector2 targetScale = Vector2.One;
        /// <summary>
        /// The acceleration the kind was given in Activate. It is put back when a thrown enemy
        /// drops or a grabbed one is let go.
        /// </summary>
        private Vector2 originalAcceleration;
        /// <summary>
        /// How far the last Update moved the event, including the physics step.
        /// </summary>
        private Vector2 totalMovement;
        /// <summary>
        /// Entity a lerping enemy moves onto. It is read again every update, so a moving target is
        /// followed.
        /// </summary>
        private Entity lerpTarget;

        public Event(Vector2 position, Color color, Texture2D texture, float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, Animation animation, CollisionType collisionType, Level level)
            : base(position, color, texture, rotation, Vector2.Zero, scale, spriteEffects, layer, animation,
                   new Rectangle(0, 0, Global.TileSizeX, Global.TileSizeY), Vector2.Zero, collisionType, true, true, true,
                   Vector2.Zero, Vector2.Zero, Vector2.One, Vector2.Zero)
        {
            Level = level;
        }

        /// <summary>
        /// Makes this event a fresh one of the given type at the given position.
        /// </summary>
        public override void Activate(Vector2 position, EntityType type, Level level, Facing facing)
        {
            // SoftReset comes first, so the values set below are the ones that remain.
            SoftReset();
            // Must come before base.Activate, which starts the current animation.
            CurrentAnimation = Animation.getAnimation(((int)type).ToString());
            Layer = 0.5f;
            // A reused event may have had another hitbox, so every event starts one tile in size.
            hitbox = new Rectangle(0, 0, Global.TileSizeX, Global.TileSizeY);
            base.Activate(position, type, level, facing);
            // Set together with position, so desiredPosition does not keep the value from the
            // event's last use.
            desiredPosition = position;
            sourceRectangle = CurrentAnimation.SourceRectangle;
            enemyState = EnemyState.Normal;
            grabState = PickupGrabState.NotGrabbedPickedUpThrownRebouding;
            dialogue = null;
            startTile = false;
            endTile = false;
            warpLocation = null;
            targetScale = Vector2.One;
            lerpTarget = null;
            totalMovement = Vector2.Zero;
            // Movement is zeroed for every type. Only enemies get gravity and a walking speed, in
            // the default branch below.
            velocity = Vector2.Zero;
            acceleration = Vector2.Zero;
            maxVelocity = Vector2.Zero;
            drag = Vector2.One;
            canBePickedUp = false;
            movable = false;
            // Every event starts passable; only enemies become solid below.
            CollisionType = CollisionType.Passable;

            switch (type)
            {
                case EntityType.COIN:
                case EntityType.HEART:
                case EntityType.ADAM:
                case EntityType.BANJOMIKE:
                case EntityType.PARISH:
                case EntityType.REDGIRL:
                case EntityType.STEPH:
                case EntityType.GREENGIRL:
                case EntityType.MATCHSTICK:
                case EntityType.MYSTIC:
                case EntityType.RED_ATTENDANT:
                case EntityType.GREEN_GUY:
                case EntityType.DUDE_ATTENDANT:
                case EntityType.CYAN_LADY:
                case EntityType.KONRAD:
                case EntityType.LINCOLN:
                case EntityType.WARLOCK:
                case EntityType.BUFFALO_DEMON:
                case EntityType.CLOUD:
                case EntityType.RAIN:
                    kind = EventKind.Passable;
                    break;
                case EntityType.SMOKE:
                case EntityType.COIN_DISAPPEARING_IMAGE:
                case EntityType.GRAVITY_FLIPPER_IMAGE:
                case EntityType.BOSS4_SHOT_IMAGE:
                case EntityType.EXPLOSION:
                    kind = EventKind.Effect;
                    // The maximum is set on every activation because a throw may have left it at
                    // 2000 ms.
                    Timers[(int)TimerNameType.LIFE_TIMER].MaxMilliseconds = EFFECT_MILLISECONDS;
                    resetTimer(TimerNameType.LIFE_TIMER);
                    break;
                case EntityType.PINK_PETALS:
                case EntityType.TAN_PETALS:
                    kind = EventKind.Petal;
                    // Petals start at zero size and grow in Update toward TargetScale.
                    Scale = Vector2.Zero;
                    break;
                default:
                    // This one type number becomes a hidden passable object. Any type not listed
                    // above becomes an enemy.
                    if ((int)type == 128)
                    {
                        // Talk and warp zones are only places in the map.
                        kind = EventKind.Passable;
                        Visible = false;
                    }
                    else
                    {
                        kind = EventKind.Enemy;
                        CollisionType = CollisionType.Impassable;
                        movable = true;
                        // Enemies fall with the game's gravity, up to the game's fall speed.
                        acceleration = new Vector2(0, Global.accelerationY);
                        // walkingSpeed gives 0 to enemies that stand still. This turns off both
                        // walking in updateEnemy and turning at walls.
                        maxVelocity = new Vector2(walkingSpeed(type), Global.maxVelocityY);
                        canBePickedUp = isPickupAble(type);
                    }
                    break;
            }
            // Recorded after the switch so it holds the kind's own acceleration, which is zero for
            // every kind but enemies.
            originalAcceleration = acceleration;
        }

        /// <summary>
        /// Walking speed for each enemy type, for example 30 for MOBYM. Types not listed get 0 and
        /// stand still.
        /// </summary>
        private static float walkingSpeed(EntityType type)
        {
            switch (type)
            {
                case EntityType.MOBYM:
                case EntityType.GRAVITY_FLIPPER:
                    return 30;
                case EntityType.CARFEE:
                    return 40;
                case EntityType.DRILL:
                    return 25;
                case EntityType.ICE_DUDE:
                    return 20;
            }
            return 0;
        }

        /// <summary>
        /// Enemy types the player may pick up; pickupAble reports the answer.
        /// </summary>
        private static bool isPickupAble(EntityType type)
        {
            switch (type)
            {
                case EntityType.MOBYM:
                case EntityType.WOOD_MOBYM:
                case EntityType.SHELL_SPITTER:
                case EntityType.ICE_DUDE:
                case EntityType.DRILL:
                case EntityType.GRAVITY_FLIPPER:
                case EntityType.CHAKRAM:
                case EntityType.LOTUS:
                case EntityType.SHELL:
                case EntityType.MACE:
                    return true;
            }
            return false;
        }

        public override void Update(GameTime gameTime)
        {
            // Kept so totalMovement can measure the whole update, including the base step.
            Vector2 startPosition = position;
            // Only the milliseconds part of the elapsed time is passed to the timers.
            int milliseconds = gameTime.ElapsedGameTime.Milliseconds;
            switch (kind)
            {
                case EventKind.Effect:
                    // Effects drift by their acceleration and remove themselves after a short life.
                    velocity += acceleration * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    position += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    updateTimer(TimerNameType.LIFE_TIMER, milliseconds);
                    if (isTimerDone(TimerNameType.LIFE_TIMER))
                    {
                        // The event removes itself from the level but still finishes the base
                        // update below.
                        Level.removeEvent(this);
                    }
                    break;
                case EventKind.Petal:
                    // Each update covers 2% of the remaining gap. Growing from 0 toward 1, the
                    // scale is 0.02 after one update and about 0.04 after two. It nears 1 but
                    // never reaches it exactly.
                    Scale = Vector2.Lerp(Scale, targetScale, 0.02f);
                    break;
                case EventKind.Enemy:
                    updateEnemy(milliseconds);
                    break;
            }
            base.Update(gameTime);
            // Measured after base.Update, so it holds all of this frame's movement.
            totalMovement = position - startPosition;
        }

        private void updateEnemy(int milliseconds)
        {
            // A lerping enemy skips walking and throw handling until it arrives.
            if (enemyState == EnemyState.Lerping)
            {
                position = Vector2.Lerp(position, lerpTarget.Position, LERP_AMOUNT);
                // Under 1 pixel away, it snaps exactly onto the target, because the lerp alone
                // only approaches it.
                if (Vector2.Distance(position, lerpTarget.Position) < 1)
                {
                    // Set in its place: it stays there and stops spinning.
                    position = lerpTarget.Position;
                    RotateAmount = 0;
                    Rotation = 0;
                    enemyState = EnemyState.Normal;
                }
                // Kept equal to position for as long as the enemy is lerping.
                desiredPosition = position;
                return;
            }
            if (grabState == PickupGrabState.Thrown || grabState == PickupGrabState.Rebounding)
            {
                // The speed is fixed again each update from the facing, with no vertical part.
                // Gravity was turned off by notifyThrown, so the enemy flies level.
                velocity = new Vector2(facing == Facing.left ? -THROWN_SPEED : THROWN_SPEED, 0);
                // One life timer covers both directions of the flight: a rebound does not reset
                // it.
                updateTimer(TimerNameType.LIFE_TIMER, milliseconds);
                if (isTimerDone(TimerNameType.LIFE_TIMER))
                {
                    drop();
                }
            }
            else if (grabState == PickupGrabState.NotGrabbedPickedUpThrownRebouding && enemyState == EnemyState.Normal && maxVelocity.X > 0)
            {
                // A free, normal enemy with a walking speed moves at that full speed in the
                // direction it faces.
                velocity.X = facing == Facing.left ? -maxVelocity.X : maxVelocity.X;
            }
            else if (grabState == PickupGrabState.NotGrabbedPickedUpThrownRebouding)
            {
                // A free enemy that has no walking speed, or is not in the Normal state, has its
                // sideways speed cleared each update; falling is left to gravity.
                velocity.X = 0;
            }
        }

        /// <summary>
        /// A thrown enemy stops spinning and falls as an ordinary enemy again.
        /// </summary>
        private void drop()
        {
            grabState = PickupGrabState.NotGrabbedPickedUpThrownRebouding;
            RotateAmount = 0;
            Rotation = 0;
            velocity = Vector2.Zero;
            // Gravity comes back, so the dropped enemy falls.
            acceleration = originalAcceleration;
        }

        /// <summary>
        /// Bosses are not in the level's events, so they look for players touching them.
        /// </summary>
        protected void touchPlayers()
        {
            Rectangle box = HitboxWorld();
            foreach (Player player in Level.Players)
            {
                Rectangle playerBox = player.HitboxWorld();
                if (!playerBox.Intersects(box))
                    continue;
                // Same side test as the collision handler: a boss whose centre is at or right of
                // the player's centre stops the player at the boss's left edge.
                if (box.Center.X >= playerBox.Center.X)
                    player.hitRight(this);
                else
                    player.hitLeft(this);
            }
        }

        #region Collision

        public override void hitLeft(Entity other)
        {
            // The event is first stopped at the wall, and then turnAtWall decides its new facing
            // or state.
            base.hitLeft(other);
            turnAtWall(Facing.right);
        }

        public override void hitRight(Entity other)
        {
            base.hitRight(other);
            turnAtWall(Facing.left);
        }

        private void turnAtWall(Facing away)
        {
            if (grabState == PickupGrabState.Thrown)
            {
                // The first wall sends a thrown enemy back the way it came.
                grabState = PickupGrabState.Rebounding;
                // The facing flips, so updateEnemy now flies the enemy back the other way.
                facing = away;
            }
            else if (grabState == PickupGrabState.Rebounding)
            {
                // A second wall ends the throw.
                drop();
            }
            else if (maxVelocity.X > 0)
            {
                // A walking enemy turns around; one with no walking speed keeps its facing.
                facing = away;
            }
        }

        /// <summary>
        /// A player standing on this event tells it so every update. The player is carried by
        /// this event's movement (totalMovementVector), so its own sideways speed is dropped.
        /// </summary>
        public override void hitTop(Entity other)
        {
            Player player = other as Player;
            if (player == null)
            {
                base.hitTop(other);
            }
            else
            {
                // A player above the event does not push it down. Only the player's sideways speed
                // is set to 0.
                player.Velocity = new Vector2(0, player.Velocity.Y);
            }
        }

        public void checkForPitsNoSnapCheck()
        {
            Rectangle box = HitboxWorld();
            // Looks one pixel below the box's bottom edge at its horizontal centre. A box with
            // centre x 40 and Bottom 64 tests the point (40, 65).
            Vector2 below = Level.convertPositionToTilePosition(new Vector2(box.Center.X, box.Bottom + 1));
            Entity tile = Level.getTile((int)below.X, (int)below.Y);
            // Only a missing or passable tile clears isOnSomething. A platform or solid tile
            // leaves it as it was, and nothing is moved either way.
            if (tile == null || tile.CollisionType == CollisionType.Passable)
            {
                isOnSomething = false;
            }
        }

        #endregion

        #region Pickup

        public void notifyPickup(Player player)
        {
            // The holder places it every update, so it does not move by itself.
            grabState = PickupGrabState.PickedUp;
            movable = false;
            // Any lerp or spin the enemy was in ends when it is picked up.
            enemyState = EnemyState.Normal;
            velocity = Vector2.Zero;
            RotateAmount = 0;
            Rotation = 0;
        }

        public void notifyGrabbed(Player player)
        {
            // Like a pickup, but enemyState is kept as it was.
            grabState = PickupGrabState.Grabbed;
            movable = false;
            velocity = Vector2.Zero;
            RotateAmount = 0;
            Rotation = 0;
        }

        public void notifyNotGrabbed(Player player)
        {
            // Free again, with gravity, drawn at the event layer without offset or flip.
            grabState = PickupGrabState.NotGrabbedPickedUpThrownRebouding;
            movable = true;
            acceleration = originalAcceleration;
            RenderOffset = Vector2.Zero;
            SpriteEffectsRef = SpriteEffects.None;
            Layer = 0.5f;
        }

        public void notifyThrown(Player player)
        {
            grabState = PickupGrabState.Thrown;
            movable = true;
            // Gravity is off during the flight; drop puts it back.
            acceleration = Vector2.Zero;
            SpriteEffectsRef = SpriteEffects.None;
            Layer = 0.5f;
            // The timer is reset and given its maximum before the first updateEnemy of the flight
            // counts toward 2000 ms.
            resetTimer(TimerNameType.LIFE_TIMER);
            Timers[(int)TimerNameType.LIFE_TIMER].MaxMilliseconds = THROWN_MILLISECONDS;
        }

        /// <summary>
        /// Moves spinning onto the target and stays set there.
        /// </summary>
        public void LerpAndSpinTo(Entity target)
        {
            lerpTarget = target;
            enemyState = EnemyState.Lerping;
            // Any throw is cancelled, so updateEnemy's lerp branch alone moves it.
            grabState = PickupGrabState.NotGrabbedPickedUpThrownRebouding;
            movable = false;
            // Spin amount of 20 degrees, set back to 0 on arrival.
            RotateAmount = MathHelper.ToRadians(20f);
            SpriteEffectsRef = SpriteEffects.None;
        }

        #endregion

        /// <summary>
        /// Puffs of smoke from the area's centre, drifting left, right, up, down, and staying.
        /// </summary>
        public void spawnSmoke(Vector2 position, Rectangle area, int left, int right, int up, int down, int still)
        {
            // area is measured from position. An area centred at (8, 8) with position (100, 50)
            // spawns puffs at (108, 58).
            Vector2 center = position + new Vector2(area.Center.X, area.Center.Y);
            spawnSmokeDrifting(center, new Vector2(-40, 0), left);
            spawnSmokeDrifting(center, new Vector2(40, 0), right);
            spawnSmokeDrifting(center, new Vector2(0, -40), up);
            spawnSmokeDrifting(center, new Vector2(0, 40), down);
            spawnSmokeDrifting(center, Vector2.Zero, still);
        }

        private void spawnSmokeDrifting(Vector2 position, Vector2 acceleration, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each puff lands -4 to 4 pixels off on each axis, since Next's upper bound is
                // excluded. It lives for the 500 ms effect time.
                Event smoke = Level.spawnEvent(position + new Vector2(Level.rand.Next(-4, 5), Level.rand.Next(-4, 5)), EntityType.SMOKE);
                // Replaces the zero acceleration Activate gave the smoke, so the puff speeds up in
                // that direction.
                smoke.Acceleration = acceleration;
            }
        }

        /// <summary>
        /// Events are ordered by layer.
        /// </summary>
        public int CompareTo(Event other)
        {
            // When sorted, lower layers come first.
            return Layer.CompareTo(other.Layer);
        }

        #region Properties

        public bool pickupAble
        {
            get { return canBePickedUp; }
        }

        public PickupGrabState pickupGrabState
        {
            get { return grabState; }
        }

        public Vector2 totalMovementVector
        {
            // A player standing on this event is carried by this amount.
            get { return totalMovement; }
        }

        public string Dialogue
        {
            get { return dialogue; }
            set { dialogue = value; }
        }

        public bool StartTile
        {
            get { return startTile; }
            set { startTile = value; }
        }

        public bool EndTile
        {
            get { return endTile; }
            set { endTile = value; }
        }

        public WarpLocation WarpLocation
        {
            get { return warpLocation; }
            set { warpLocation = value; }
        }

        public Vector2 TargetScale
        {
            // Set after activation to make a petal grow.
            set { targetScale = value; }
        }

        public Vector2 OriginalAcceleration
        {
            // Changes the acceleration a dropped or released enemy returns to.
            set { originalAcceleration = value; }
        }

        #endregion
    }
}
