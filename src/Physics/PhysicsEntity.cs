/*
 * Moving entities advance by integrating velocity from acceleration and drag, clamping only
 * vertical speed, and handing a whole-pixel step to the level's collision handler. Update does
 * this only for movable, active entities and always calls the base update afterwards. The hit
 * callbacks cancel the velocity component pointing into whatever was struck and resync
 * desiredPosition to the current position; top and bottom hits mark the entity as resting on
 * something depending on the sign of vertical acceleration. SoftReset clears motion and contact
 * state but keeps acceleration, drag and maxVelocity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;

namespace CurseOfTheCrescentIsleDX.Physics
{
    /// <summary>
    /// An entity that moves: each update integrates acceleration, drag and maximum velocity, then
    /// the level's CollisionHandler moves it against the tiles and solid events.
    /// </summary>
    public class PhysicsEntity : Entity
    {
        protected Vector2 velocity;
        protected Vector2 acceleration;
        protected Vector2 drag;
        protected Vector2 maxVelocity;
        protected Vector2 desiredPosition;
        protected Vector2 remainderVelocity;
        protected bool isOnSomething;
        protected bool forceJump;
        protected bool waterRippling;
        protected sbyte[] rippleArray = new sbyte[32];
        public Entity standOnTile;
        private Vector2 previousVelocity;

        public PhysicsEntity(Vector2 position, Color color, Texture2D texture, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layer, Animation currentAnimation, Rectangle hitbox, Vector2 hitboxOffset, CollisionType collisionType, bool movable, bool active, bool visible, Vector2 velocity, Vector2 acceleration, Vector2 drag, Vector2 maxVelocity)
            : base(position, color, texture, rotation, origin, scale, spriteEffects, layer, currentAnimation, hitbox, hitboxOffset, collisionType, movable, active, visible)
        {
            this.velocity = velocity;
            this.acceleration = acceleration;
            this.drag = drag;
            this.maxVelocity = maxVelocity;
            // Starts at the spawn position so DesiredHitboxWorld gives a meaningful hitbox before
            // the first update.
            desiredPosition = position;
        }

        public override void Update(GameTime gameTime)
        {
            // A frozen or inactive entity keeps its velocity and leftover fraction untouched until
            // it moves again.
            if (movable && Active)
            {
                updatePhysics((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Moves by this update's velocity in whole pixels, keeping the fraction for the next
        /// update so slow movers still move.
        /// </summary>
        protected void updatePhysics(float seconds)
        {
            // Saved before integration, so it holds the last update's velocity after any zeroing
            // by collision callbacks.
            previousVelocity = velocity;
            velocity += acceleration * seconds;
            // Drag scales velocity once per update rather than per second, so a drag.X of 0.9
            // removes a tenth each frame whatever the frame length.
            velocity *= drag;
            // A vertical limit of zero or less disables the clamp; horizontal speed is never
            // clamped here.
            if (maxVelocity.Y > 0)
            {
                velocity.Y = MathHelper.Clamp(velocity.Y, -maxVelocity.Y, maxVelocity.Y);
            }
            Vector2 move = velocity * seconds + remainderVelocity;
            // Casting truncates toward zero, so a move of 2.7 steps 2 and carries 0.7, and a move
            // of -2.7 steps -2 and carries -0.7.
            Vector2 step = new Vector2((int)move.X, (int)move.Y);
            remainderVelocity = move - step;
            Level.CollisionHandler.move(this, step);
            // Resynced after the handler has placed the entity, so the next desired hitbox starts
            // from the resolved spot.
            desiredPosition = position;
            // Runs after the position has settled, so an override sees where the entity actually
            // ended up.
            testForWater1Collision();
        }

        public override void SoftReset()
        {
            base.SoftReset();
            velocity = Vector2.Zero;
            previousVelocity = Vector2.Zero;
            remainderVelocity = Vector2.Zero;
            desiredPosition = Vector2.Zero;
            isOnSomething = false;
            forceJump = false;
            waterRippling = false;
            standOnTile = null;
        }

        #region Collision

        public override void hitLeft(Entity other)
        {
            base.hitLeft(other);
            desiredPosition = position;
            // Only leftward speed is cancelled; speed away from the wall is kept.
            if (velocity.X < 0)
                velocity.X = 0;
        }

        public override void hitRight(Entity other)
        {
            base.hitRight(other);
            desiredPosition = position;
            if (velocity.X > 0)
                velocity.X = 0;
        }

        public override void hitTop(Entity other)
        {
            base.hitTop(other);
            desiredPosition = position;
            if (velocity.Y < 0)
                velocity.Y = 0;
            // Under reversed gravity the ceiling is the floor.
            if (acceleration.Y < 0)
                isOnSomething = true;
        }

        public override void hitBottom(Entity other)
        {
            base.hitBottom(other);
            desiredPosition = position;
            if (velocity.Y > 0)
                velocity.Y = 0;
            // With zero vertical acceleration a floor hit also counts as standing.
            if (acceleration.Y >= 0)
                isOnSomething = true;
        }

        /// <summary>
        /// The hitbox at the position this entity is trying to move to.
        /// </summary>
        public virtual Rectangle DesiredHitboxWorld()
        {
            // Rounds to the nearest pixel, unlike the truncation in updatePhysics: a desired X of
            // 10.6 with an offset of 2 gives 12.6, so the left edge is 13.
            return new Rectangle((int)Math.Round(desiredPosition.X + hitboxOffset.X), (int)Math.Round(desiredPosition.Y + hitboxOffset.Y), hitbox.Width, hitbox.Height);
        }

        /// <summary>
        /// Called after each move; the player splashes WATER1 tiles here.
        /// </summary>
        public virtual void testForWater1Collision()
        {
        }

        #endregion

        #region Properties

        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        public Vector2 PreviousVelocity
        {
            get { return previousVelocity; }
            set { previousVelocity = value; }
        }

        public Vector2 Acceleration
        {
            get { return acceleration; }
            set { acceleration = value; }
        }

        public Vector2 MaxVelocity
        {
            get { return maxVelocity; }
            set { maxVelocity = value; }
        }

        public Vector2 DesiredPosition
        {
            get { return desiredPosition; }
            set { desiredPosition = value; }
        }

        public bool IsOnSomething
        {
            get { return isOnSomething; }
            set { isOnSomething = value; }
        }

        public bool ForceJump
        {
            get { return forceJump; }
            set { forceJump = value; }
        }

        public bool WaterRippling
        {
            get { return waterRippling; }
            set { waterRippling = value; }
        }

        #endregion
    }
}
