using System;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
    /// <summary>
    /// One rectangle of the sprite sheet shown for a number of milliseconds.
    /// </summary>
    public class Frame
    {
        /// <summary>
        /// Frames named by a number that Config.xml does not list last this long.
        /// </summary>
        private const ushort TILE_FRAME_MILLISECONDS = 100;
        private const int TILES_PER_ROW = 128;

        private Rectangle textureLocation;
        private TimerCustom timer;
        private int currentMilliseconds;

        public Frame(Rectangle textureLocation, ushort milliseconds)
        {
            this.textureLocation = textureLocation;
            timer = new TimerCustom(milliseconds);
        }

        public Rectangle TextureLocation
        {
            get { return textureLocation; }
            set { textureLocation = value; }
        }

        public TimerCustom Timer
        {
            get { return timer; }
        }

        /// <summary>
        /// How long this frame has been shown since it came up.
        /// </summary>
        public int CurrentMilliseconds
        {
            get { return currentMilliseconds; }
            set { currentMilliseconds = value; }
        }

        /// <summary>
        /// A new frame for a frame name: a FrameType member from Config.xml, or a tile number.
        /// </summary>
        public static Frame getFrame(string frameName)
        {
            int tile;
            if (int.TryParse(frameName, out tile))
            {
                return new Frame(getRectangle(frameName), TILE_FRAME_MILLISECONDS);
            }
            Frame frame = Global.frameDictionary[(FrameType)Enum.Parse(typeof(FrameType), frameName)];
            return new Frame(frame.TextureLocation, frame.Timer.MaxMilliseconds);
        }

        /// <summary>
        /// Tile number n is the TileSizeX by TileSizeY cell n of the sheet, counted row by row
        /// from the top-left, 128 cells to a row.
        /// </summary>
        public static Rectangle getRectangle(string frameName)
        {
            int tile;
            if (!int.TryParse(frameName, out tile))
            {
                return Global.frameDictionary[(FrameType)Enum.Parse(typeof(FrameType), frameName)].TextureLocation;
            }
            return new Rectangle((tile % TILES_PER_ROW) * Global.TileSizeX, (tile / TILES_PER_ROW) * Global.TileSizeY, Global.TileSizeX, Global.TileSizeY);
        }
    }
}
