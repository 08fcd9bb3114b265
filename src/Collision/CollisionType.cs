namespace CurseOfTheCrescentIsleDX.Collision
{
    /// <summary>
    /// Represents the type of a geometric TileCollisionPolygon
    /// </summary>
    public enum CollisionType
    { 
        /// <summary>
        /// Passable is 0, so an unset CollisionType field counts as having no solid collision.
        /// </summary>
        Passable=0, //Has no solid geometric collision
        Impassable=1, //A "wall" that can't be walked through
        Platform=2 //A platform that can walk on but NOT through (can also walk through ladders)
    }
}
