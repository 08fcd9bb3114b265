using System;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;

namespace CurseOfTheCrescentIsleDX.LevelProcessing
{
    /// <summary>
    /// Follows the first player, easing toward it and staying inside the level. offSet is the
    /// top-left of the view in world pixels.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// The part of the level being shown, in world pixels.
        /// </summary>
        public static Rectangle viewPort;

        private const float EASING = 0.1f;

        public Vector2 offSet;
        private Vector2 maximum;
        private Vector2? loggedOffset;

        public Camera()
        {
            updateViewPort();
        }

        public Vector2 Scale
        {
            get { return new Vector2(Global.CameraScale.X, Global.CameraScale.Y); }
        }

        private Vector2 ViewSize
        {
            get { return new Vector2(Global.ScreenWidth / Scale.X, Global.ScreenHeight / Scale.Y); }
        }

        /// <summary>
        /// Takes the level's size in tiles.
        /// </summary>
        public void updateMaximums(Vector2 levelSizeInTiles)
        {
            maximum = new Vector2(Math.Max(0, levelSizeInTiles.X * Global.TileSizeX - ViewSize.X),
                                  Math.Max(0, levelSizeInTiles.Y * Global.TileSizeY - ViewSize.Y));
        }

        public void Update(Player follow)
        {
            Rectangle box = follow.HitboxWorld();
            Vector2 target = new Vector2(box.Center.X, box.Center.Y) - ViewSize / 2;
            offSet += (target - offSet) * EASING;
            offSet = Vector2.Clamp(offSet, Vector2.Zero, maximum);
            updateViewPort();
        }

        private void updateViewPort()
        {
            viewPort = new Rectangle((int)offSet.X, (int)offSet.Y, (int)ViewSize.X, (int)ViewSize.Y);
        }

        /// <summary>
        /// Remembers the offset before a shake so ResetOffset can go back to it.
        /// </summary>
        public void LogOffset()
        {
            loggedOffset = offSet;
        }

        public void ResetOffset()
        {
            if (loggedOffset.HasValue)
            {
                offSet = loggedOffset.Value;
                updateViewPort();
            }
        }

        public void DestroyLogOffset()
        {
            loggedOffset = null;
        }
    }
}
