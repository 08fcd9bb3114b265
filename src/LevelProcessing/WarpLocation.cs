using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.LevelProcessing
{
    /// <summary>
    /// A stage and a tile in it; a tile position of zero means the stage's start tile.
    /// </summary>
    public class WarpLocation
    {
        private LevelNameEnum levelName;
        private Vector2 tileposition;

        public WarpLocation(LevelNameEnum levelName, Vector2 tilePosition)
        {
            this.levelName = levelName;
            this.tileposition = tilePosition;
        }

        public LevelNameEnum LevelName
        {
            get { return levelName; }
        }

        public Vector2 Tileposition
        {
            get { return tileposition; }
        }
    }
}
