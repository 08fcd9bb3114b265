/*
 * A boss is an Event that stays put and hurts players on contact; Boss holds all of that, and
 * Boss1, Boss2Part1, Boss3 and Boss4 only choose the EntityType tag it stores. The Boss
 * constructor passes the drawing and collision arguments to Event, then sets the tag, the active
 * and visible flags and a hitbox anchored at (0, 0); with 16-pixel tiles that hitbox is 32 by 32
 * pixels. Each Update advances the Event first and only then checks for touching players.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;

namespace CurseOfTheCrescentIsleDX.Gameplay.States
{
    /// <summary>
    /// A boss stands where the level puts it, plays its animation and hurts a player who touches
    /// it, like any solid event. The level creates, updates and draws it itself.
    /// </summary>
    public class Boss : Event
    {
        /// <summary>
        /// The tag, flags, hitbox and collision type are assigned after the Event constructor
        /// returns, so these are the values the boss starts with.
        /// </summary>
        public Boss(Vector2 position, Vector2 velocity, Color color, Texture2D texture, float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, bool movable, bool active, bool visible, bool solid, int hitPoints, float speed, Animation animation, CollisionType collisionType, Level level, EntityType type)
            : base(position, color, texture, rotation, scale, spriteEffects, layer, animation, collisionType, level)
        {
            // The EntityType tag is the only thing the four subclasses set differently.
            this.type = type;
            this.Active = active;
            this.Visible = visible;
            this.movable = false;
            this.position = position;
            // The boss frames are two tiles square.
            hitbox = new Rectangle(0, 0, Global.TileSizeX * 2, Global.TileSizeY * 2);
            CollisionType = collisionType;
        }

        /// <summary>
        /// Order matters: base.Update runs first, so the contact check sees the boss as it stands
        /// after this frame's update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            touchPlayers();
        }
    }

    /// <summary>
    /// Boss1 adds nothing but the BOSS1 tag.
    /// </summary>
    public class Boss1 : Boss
    {
        public Boss1(Vector2 position, Vector2 velocity, Color color, Texture2D texture, float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, bool movable, bool active, bool visible, bool solid, int hitPoints, float speed, Animation animation, CollisionType collisionType, Level level)
            : base(position, velocity, color, texture, rotation, scale, spriteEffects, layer, movable, active, visible, solid, hitPoints, speed, animation, collisionType, level, EntityType.BOSS1)
        {
        }
    }

    public class Boss2Part1 : Boss
    {
        /// <summary>
        /// Boss2Part1 is tagged BOSS2.
        /// </summary>
        public Boss2Part1(Vector2 position, Vector2 velocity, Color color, Texture2D texture, float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, bool movable, bool active, bool visible, bool solid, int hitPoints, float speed, Animation animation, CollisionType collisionType, Level level)
            : base(position, velocity, color, texture, rotation, scale, spriteEffects, layer, movable, active, visible, solid, hitPoints, speed, animation, collisionType, level, EntityType.BOSS2)
        {
        }
    }

    public class Boss3 : Boss
    {
        /// <summary>
        /// Boss3 is tagged BOSS3.
        /// </summary>
        public Boss3(Vector2 position, Vector2 velocity, Color color, Texture2D texture, float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, bool movable, bool active, bool visible, bool solid, int hitPoints, float speed, Animation animation, CollisionType collisionType, Level level)
            : base(position, velocity, color, texture, rotation, scale, spriteEffects, layer, movable, active, visible, solid, hitPoints, speed, animation, collisionType, level, EntityType.BOSS3)
        {
        }
    }

    public class Boss4 : Boss
    {
        /// <summary>
        /// Boss4 is tagged BOSS4.
        /// </summary>
        public Boss4(Vector2 position, Vector2 velocity, Color color, Texture2D texture, float rotation, Vector2 scale, SpriteEffects spriteEffects, float layer, bool movable, bool active, bool visible, bool solid, int hitPoints, float speed, Animation animation, CollisionType collisionType, Level level, GameModeType gameModeType)
            : base(position, velocity, color, texture, rotation, scale, spriteEffects, layer, movable, active, visible, solid, hitPoints, speed, animation, collisionType, level, EntityType.BOSS4)
        {
        }
    }
}
