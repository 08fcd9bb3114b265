namespace CurseOfTheCrescentIsleDX.LevelProcessing
{
    /// <summary>
    /// The stages; each member but Failure has a map of the same name in Content/Maps.
    /// </summary>
    public enum LevelNameEnum
    {
        /// <summary>
        /// First, so a new Level's name (0) is never a real stage; also the answer to an unknown
        /// password.
        /// </summary>
        Failure = 0,
        Level1Part1,
        Level1TowerTopSecret,
        Level1BottomBossRoom,
        Level2Part6,
        Level3Part7,
        Level4Part6,
        Level4Part7,
        BossRoom1,
        BossRushLevel2Part6,
        BossRushLevel3Part7,
        BossRushLevel4Part7
    }
}
