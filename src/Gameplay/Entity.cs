/*
 * Base of every tile, event and player. It adds a type, a facing, a hitbox, active and visible
 * flags, a level and a bank of timers to the animated sprite. Activate runs each time a pooled
 * entity is placed: it sets position, type, level and facing, and restarts the animation.
 * Collision code calls the hit methods with the entity that was touched, and each one snaps this
 * entity flush against that side; subclasses extend them. HitboxWorld rebuilds the world box from
 * the current position on every call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    /// <summary>
    /// An animated sprite with a type, a hitbox and timers: every tile, event and player of a
    /// level.
    /// </summary>
    public class Entity : AnimatedSprite
    {
        protected EntityType type;
        protected Facing facing;
        /// <summary>
        /// Offset of the hitbox from position, in pixels. The world box is position plus this
        /// offset, rounded.
        /// </summary>
        protected Vector2 hitboxOffset;
        protected bool movable;
        /// <summary>
        /// Only Width and Height are used; the box's place comes from position and hitboxOffset.
        /// </summary>
        public Rectangle hitbox;
        /// <summary>
        /// Cached world box, rebuilt by calculateHitboxWorldLocal.
        /// </summary>
        private Rectangle hitboxWorld;
        private CollisionType collisionType;
        private bool active;
        private bool visible;
        private bool vineWiggling;
        private Level level;
        /// <summary>
        /// Indexed by TimerNameType values.
        /// </summary>
        private TimerCustom[] timers;

        public Entity(Vector2 position, Color color, Texture2D texture, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layer, Animation currentAnimation, Rectangle hitbox, Vector2 hitboxOffset, CollisionType collisionType, bool movable, bool active, bool visible)
            : base(position, color, texture, rotation, origin, scale, spriteEffects, layer, currentAnimation)
        {
            this.hitbox = hitbox;
            this.hitboxOffset = hitboxOffset;
            this.collisionType = collisionType;
            this.movable = movable;
            this.active = active;
            this.visible = visible;
            // Every slot holds a timer, so tiles and events can use any TimerNameType.
            timers = new TimerCustom[32];
            for (int i = 0; i < timers.Length; i++)
            {
                timers[i] = new TimerCustom(1000);
            }
            // Computed here so the cached box is valid before the first Activate.
            calculateHitboxWorldLocal();
        }

        public virtual void Activate(Vector2 position, EntityType type, Level level, Facing facing)
        {
            this.position = position;
            this.type = type;
            this.level = level;
            this.facing = facing;
            active = true;
            visible = true;
            // CurrentAnimation must already be set at this point; Event sets it before calling
            // this.
            CurrentAnimation.Start();
            // position was written directly above, so the world box must be recomputed.
            calculateHitboxWorldLocal();
        }

        public override void Update(GameTime gameTime)
        {
            if (vineWiggling)
            {
                // A vine being climbed shakes one pixel from side to side for a moment.
                updateTimer(TimerNameType.VINE_WIGGLE_TIMER, gameTime.ElapsedGameTime.Milliseconds);
                // The elapsed time in 64 ms steps picks the side: 0–63 ms gives +1, 64–127 gives
                // -1, and 128–191 gives +1 again. The vine keeps swapping sides every 64 ms until
                // its timer is done.
                renderOffset.X = (millisecondsComplete(TimerNameType.VINE_WIGGLE_TIMER) / 64) % 2 == 0 ? 1 : -1;
                if (isTimerDone(TimerNameType.VINE_WIGGLE_TIMER))
                {
                    vineWiggling = false;
                    // The offset is cleared so the vine comes to rest in its own place.
                    renderOffset.X = 0;
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch drawer)
        {
            // An inactive or invisible entity, or one without a texture, draws nothing.
            if (visible && active && texture != null)
            {
                base.Draw(drawer);
            }
        }

        #region Collision

        public void calculateHitboxWorldLocal()
        {
            // For example, position (10.6, 4.4) with offset (2, 0) gives a box at (13, 4), with
            // the hitbox's width and height.
            hitboxWorld = new Rectangle((int)Math.Round(position.X + hitboxOffset.X), (int)Math.Round(position.Y + hitboxOffset.Y), hitbox.Width, hitbox.Height);
        }

        public virtual Rectangle HitboxWorld()
        {
            // Because it is recomputed on each call, the box is right even after position was
            // written directly, as the hit methods do.
            calculateHitboxWorldLocal();
            return hitboxWorld;
        }

        /// <summary>
        /// Something is on this entity's left: it is stopped against that thing's right edge.
        /// </summary>
        public virtual void hitLeft(Entity other)
        {
            // If the other box's Right is 48 and hitboxOffset.X is 2, position.X becomes 46, so
            // this hitbox's left edge lands on 48.
            position.X = other.HitboxWorld().Right - hitboxOffset.X;
        }

        public virtual void hitRight(Entity other)
        {
            // Puts the hitbox's right edge on the other box's left edge. With a left edge of 64,
            // width 16 and offset 0, position.X becomes 48.
            position.X = other.HitboxWorld().Left - hitboxOffset.X - hitbox.Width;
        }

        public virtual void hitTop(Entity other)
        {
            // The hitbox's top lands on the other box's bottom edge.
            position.Y = other.HitboxWorld().Bottom - hitboxOffset.Y;
        }

        public virtual void hitBottom(Entity other)
        {
            // The hitbox's bottom edge lands on the other box's top. With a top of 96 and height
            // 16, position.Y becomes 80 when the offset is 0.
            position.Y = other.HitboxWorld().Top - hitboxOffset.Y - hitbox.Height;
        }

        #endregion

        #region Timers

        protected bool isTimerDone(TimerNameType timer)
        {
            // The enum value is the index into the 32-slot timers array.
            return timers[(int)timer].Done;
        }

        protected int millisecondsComplete(TimerNameType timer)
        {
            // Milliseconds counted since the last reset, capped at the maximum by
            // TimerCustom.Update.
            return timers[(int)timer].CurrentMilliseconds;
        }

        protected void resetTimer(TimerNameType timer)
        {
            timers[(int)timer].Reset();
        }

        protected void updateTimer(TimerNameType timer, int elapsedMilliseconds)
        {
            timers[(int)timer].Update(elapsedMilliseconds);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Public so others can change a timer's maximum before they use it.
        /// </summary>
        public TimerCustom[] Timers
        {
            get { return timers; }
            set { timers = value; }
        }

        public EntityType Type
        {
            get { return type; }
            set { type = value; }
        }

        public Facing Facing
        {
            get { return facing; }
            set { facing = value; }
        }

        public CollisionType CollisionType
        {
            get { return collisionType; }
            set { collisionType = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public Level Level
        {
            get { return level; }
            set { level = value; }
        }

        /// <summary>
        /// Set when a player starts climbing this vine tile.
        /// </summary>
        public bool VineWiggling
        {
            set
            {
                // Setting the flag, true or false, restarts the wiggle timer, so each new climb
                // shakes for the full time.
                vineWiggling = value;
                resetTimer(TimerNameType.VINE_WIGGLE_TIMER);
            }
        }

        #endregion
    }
}
