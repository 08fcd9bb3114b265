using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.Physics;

namespace CurseOfTheCrescentIsleDX.Collision
{
    /// <summary>
    /// Moves a PhysicsEntity one pixel at a time, first across and then up or down, stopping
    /// before the first pixel that would overlap a solid tile (or, for a player, a solid event)
    /// and telling the mover what it hit through hitLeft, hitRight, hitTop and hitBottom.
    /// </summary>
    public class CollisionHandler
    {
        private readonly List<Entity> hits = new List<Entity>();

        public void move(PhysicsEntity mover, Vector2 step)
        {
            Player player = mover as Player;
            if (player != null)
            {
                touchEvents(player);
            }
            standOnSunkTile(mover);
            moveAxis(mover, (int)step.X, true);
            // Whether it stands on something is found again by the vertical move; until then the
            // last update's answer holds.
            mover.IsOnSomething = false;
            moveAxis(mover, (int)step.Y, false);
            // Resting against the floor (or the ceiling under reversed gravity) is found by
            // looking one pixel further in the direction of gravity.
            int gravity = Math.Sign(mover.Acceleration.Y);
            if (gravity != 0 && (step.Y == 0 || Math.Sign(step.Y) == gravity))
            {
                findHits(mover, new Vector2(0, gravity));
                for (int i = 0; i < hits.Count; i++)
                {
                    notify(mover, hits[i], 0, gravity);
                }
            }
        }

        private void moveAxis(PhysicsEntity mover, int pixels, bool horizontal)
        {
            int direction = Math.Sign(pixels);
            for (int i = 0; i < Math.Abs(pixels); i++)
            {
                Vector2 offset = horizontal ? new Vector2(direction, 0) : new Vector2(0, direction);
                findHits(mover, offset);
                if (hits.Count > 0)
                {
                    for (int j = 0; j < hits.Count; j++)
                    {
                        notify(mover, hits[j], horizontal ? direction : 0, horizontal ? 0 : direction);
                    }
                    return;
                }
                mover.Position = mover.Position + offset;
                mover.DesiredPosition = mover.Position;
            }
        }

        /// <summary>
        /// A falling mover whose feet are a few pixels inside the top of a solid tile (a stage
        /// start places the queen's taller hitbox there) is set on top of it, as if it had landed.
        /// </summary>
        private void standOnSunkTile(PhysicsEntity mover)
        {
            if (mover.Acceleration.Y <= 0)
                return;
            Rectangle box = mover.HitboxWorld();
            int y = (int)Math.Floor((box.Bottom - 1) / (float)Global.TileSizeY);
            for (int x = (int)Math.Floor(box.Left / (float)Global.TileSizeX); x * Global.TileSizeX < box.Right; x++)
            {
                Entity tile = mover.Level.getTile(x, y);
                if (tile == null || !tile.Active || tile.CollisionType != CollisionType.Impassable)
                    continue;
                Rectangle tileBox = tile.HitboxWorld();
                if (box.Top < tileBox.Top && box.Bottom - tileBox.Top < Global.TileSizeY / 2)
                {
                    mover.hitBottom(tile);
                    return;
                }
            }
        }

        private void notify(PhysicsEntity mover, Entity other, int x, int y)
        {
            if (x > 0)
                mover.hitRight(other);
            else if (x < 0)
                mover.hitLeft(other);
            else if (y > 0)
                mover.hitBottom(other);
            else
                mover.hitTop(other);
        }

        /// <summary>
        /// Collects what the mover would newly overlap one step further. What it already
        /// overlaps does not block, so an entity inside a tile can still move out.
        /// </summary>
        private void findHits(PhysicsEntity mover, Vector2 offset)
        {
            hits.Clear();
            Level level = mover.Level;
            mover.DesiredPosition = mover.Position + offset;
            Rectangle next = mover.DesiredHitboxWorld();
            mover.DesiredPosition = mover.Position;
            Rectangle now = mover.HitboxWorld();

            int left = (int)Math.Floor(next.Left / (float)Global.TileSizeX);
            int right = (int)Math.Floor((next.Right - 1) / (float)Global.TileSizeX);
            int top = (int)Math.Floor(next.Top / (float)Global.TileSizeY);
            int bottom = (int)Math.Floor((next.Bottom - 1) / (float)Global.TileSizeY);
            for (int x = left; x <= right; x++)
            {
                for (int y = top; y <= bottom; y++)
                {
                    Entity tile = level.getTile(x, y);
                    if (tile == null || !tile.Active || tile.CollisionType == CollisionType.Passable)
                        continue;
                    Rectangle tileBox = tile.HitboxWorld();
                    // The level's edge is one tile object moved to each place asked for, so it
                    // is counted once.
                    if (!next.Intersects(tileBox) || now.Intersects(tileBox) || hits.Contains(tile))
                        continue;
                    // Platforms hold only what comes down onto them from above.
                    if (tile.CollisionType == CollisionType.Platform && (offset.Y <= 0 || now.Bottom > tileBox.Top))
                        continue;
                    hits.Add(tile);
                }
            }

            Player player = mover as Player;
            if (player != null && level.Events != null)
            {
                foreach (Event ev in level.Events)
                {
                    if (!isSolidFor(player, ev))
                        continue;
                    Rectangle eventBox = ev.HitboxWorld();
                    if (next.Intersects(eventBox) && !now.Intersects(eventBox))
                        hits.Add(ev);
                }
            }
        }

        /// <summary>
        /// An event the player already overlaps (it walked into the player) is handed to the
        /// player on the side it came from. The player's own code stops it at the event's edge;
        /// it is pushed there only as far as the tiles and the level's edges let it move.
        /// </summary>
        private void touchEvents(Player player)
        {
            if (player.Level.Events == null)
                return;
            Rectangle box = player.HitboxWorld();
            for (int i = 0; i < player.Level.Events.Count; i++)
            {
                Event ev = player.Level.Events[i];
                if (!isSolidFor(player, ev) || ev == player.standOnEnemy)
                    continue;
                Rectangle eventBox = ev.HitboxWorld();
                if (!box.Intersects(eventBox))
                    continue;
                float x = player.Position.X;
                if (eventBox.Center.X >= box.Center.X)
                    player.hitRight(ev);
                else
                    player.hitLeft(ev);
                int push = (int)Math.Round(player.Position.X - x);
                player.Position = new Vector2(x, player.Position.Y);
                moveAxis(player, push, true);
                box = player.HitboxWorld();
            }
        }

        private static bool isSolidFor(Player player, Event ev)
        {
            return ev != null && ev.Active && ev.CollisionType != CollisionType.Passable &&
                   ev != player.carryingEnemy && ev != player.grabbingEnemy &&
                   ev.pickupGrabState != PickupGrabState.PickedUp && ev.pickupGrabState != PickupGrabState.Grabbed;
        }
    }
}
