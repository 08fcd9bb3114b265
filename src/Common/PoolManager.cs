/*
 * Hands out tile entities and events for a stage from two pools that grow as needed, reusing
 * objects an earlier stage made before creating new ones. Each list is filled in the order objects
 * are first needed. entitiesUsed and eventsUsed count how many have been handed out since the last
 * SoftReset: objects below that index belong to the current stage, the rest are spare. SoftReset
 * must run between stages so handing out starts again at index 0; otherwise every stage would
 * create new objects. Every object made here uses the one texture given to the constructor.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;

namespace CurseOfTheCrescentIsleDX.Common
{
    /// <summary>
    /// Keeps the tiles and events of a stage so the next stage reuses them instead of making
    /// new ones. SoftReset hands every kept object out again from the start.
    /// </summary>
    public class PoolManager
    {
        /// <summary>
        /// Tiles are drawn behind events (0.5) and players.
        /// </summary>
        private const float TILE_LAYER = 0.7f;

        private Texture2D texture;
        private CollisionHandler collisionHandler;
        /// <summary>
        /// Every tile ever made. Only the first entitiesUsed of them are in use on the current
        /// stage.
        /// </summary>
        private List<Entity> entities;
        private List<Event> events;
        /// <summary>
        /// Next index to hand out. When it equals the list's Count, the pool is used up and a new
        /// object is made and added.
        /// </summary>
        private int entitiesUsed;
        private int eventsUsed;

        public PoolManager(Texture2D texture, CollisionHandler collisionHandler)
        {
            this.texture = texture;
            this.collisionHandler = collisionHandler;
            // The pool sizes are only starting capacities: the lists start empty and grow past
            // them if a stage needs more.
            entities = new List<Entity>(Global.EntityPoolSize);
            events = new List<Event>(Global.EventPoolSize);
        }

        /// <summary>
        /// A tile: solid unless Config.xml lists its number as passable or platform.
        /// </summary>
        public Entity getAvailableEntity(Vector2 position, EntityType type, Level level)
        {
            // The animation is looked up by the type's number as text, so type 5 asks for the
            // animation named "5".
            Animation animation = Animation.getAnimation(((int)type).ToString());
            Entity tile;
            if (entitiesUsed < entities.Count)
            {
                // A reused tile is soft-reset first so nothing from its last stage remains, and
                // then it gets the new animation and the tile layer.
                tile = entities[entitiesUsed];
                tile.SoftReset();
                tile.CurrentAnimation = animation;
                tile.Layer = TILE_LAYER;
            }
            else
            {
                tile = new Entity(position, Color.White, texture, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, TILE_LAYER, animation,
                                  new Rectangle(0, 0, Global.TileSizeX, Global.TileSizeY), Vector2.Zero, CollisionType.Impassable, false, true, true);
                entities.Add(tile);
            }
            entitiesUsed++;
            // Both paths set the hitbox here, so a reused tile always gets the full tile size,
            // whatever it had before.
            tile.hitbox = new Rectangle(0, 0, Global.TileSizeX, Global.TileSizeY);
            // Passable is checked before platform, so a number in both lists makes a passable
            // tile.
            if (Global.PassableTiles.Contains((int)type))
                tile.CollisionType = CollisionType.Passable;
            else if (Global.PlatformTiles.Contains((int)type))
                tile.CollisionType = CollisionType.Platform;
            else
                tile.CollisionType = CollisionType.Impassable;
            tile.Activate(position, type, level, Facing.none);
            // The source rectangle is copied after Activate, from the animation chosen above.
            tile.SourceRectangle = animation.SourceRectangle;
            return tile;
        }

        public Event getAvailableEvent(Vector2 position, EntityType type, Level level)
        {
            Event ev;
            if (eventsUsed < events.Count)
            {
                // A reused event is not reset here, unlike a tile: Event.Activate resets it and
                // picks its animation from the type.
                ev = events[eventsUsed];
            }
            else
            {
                // Activate below sets the position and animation again, so the values given here
                // only matter until then.
                ev = new Event(position, Color.White, texture, 0f, Vector2.One, SpriteEffects.None, 0.5f, Animation.getAnimation(((int)type).ToString()), CollisionType.Passable, level);
                events.Add(ev);
            }
            eventsUsed++;
            // Every event is handed out facing left.
            ev.Activate(position, type, level, Facing.left);
            return ev;
        }

        public void SoftReset()
        {
            // Nothing is cleared or deactivated here; each object keeps its old state until it is
            // handed out again.
            entitiesUsed = 0;
            eventsUsed = 0;
        }
    }
}
