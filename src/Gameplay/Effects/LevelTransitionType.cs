namespace CurseOfTheCrescentIsleDX.Gameplay.Effects
{
    /// <summary>
    /// How the tiles leave the screen when a stage is left.
    /// </summary>
    public enum LevelTransitionType
    {
        FadeToBlack,
        FadeToBlackTileScaleSmall,
        GoBlackOneTileAtATime
    }
}
