/*
 * Maps each stage to its password and to whether grabbing is allowed there, using one fixed table
 * that every lookup scans from the top, so the first matching row wins. Failure has no row:
 * getCode gives the empty string for it, getCanGrab gives false, and getStageName returns Failure
 * for any password the table lacks.
 */
using System.Collections.Generic;

namespace CurseOfTheCrescentIsleDX.LevelProcessing
{
    /// <summary>
    /// The password of each stage and whether its enemies can be ridden.
    /// </summary>
    public static class LevelTransitionManager
    {
        /// <summary>
        /// One row of the table: the stage, its password and its grab flag.
        /// </summary>
        private struct StageInfo
        {
            public LevelNameEnum Name;
            public string Code;
            public bool CanGrab;

            public StageInfo(LevelNameEnum name, string code, bool canGrab)
            {
                Name = name;
                Code = code;
                CanGrab = canGrab;
            }
        }

        /// <summary>
        /// Rows follow the enum order, one per stage other than Failure, and every name and code is
        /// distinct, so each lookup finds at most one match.
        /// </summary>
        private static readonly List<StageInfo> stages = new List<StageInfo>
        {
            new StageInfo(LevelNameEnum.Level1Part1, "KING", false),
            new StageInfo(LevelNameEnum.Level1TowerTopSecret, "TOWR", false),
            new StageInfo(LevelNameEnum.Level1BottomBossRoom, "RIDE", true),
            new StageInfo(LevelNameEnum.Level2Part6, "FIRE", true),
            new StageInfo(LevelNameEnum.Level3Part7, "MOON", true),
            new StageInfo(LevelNameEnum.Level4Part6, "RAIN", true),
            new StageInfo(LevelNameEnum.Level4Part7, "LAST", true),
            new StageInfo(LevelNameEnum.BossRoom1, "BOSS", true),
            new StageInfo(LevelNameEnum.BossRushLevel2Part6, "RUSH", true),
            new StageInfo(LevelNameEnum.BossRushLevel3Part7, "DASH", true),
            new StageInfo(LevelNameEnum.BossRushLevel4Part7, "FAST", true)
        };

        public static string getCode(LevelNameEnum name)
        {
            foreach (StageInfo stage in stages)
            {
                // For example, Level1TowerTopSecret returns "TOWR".
                if (stage.Name == name)
                    return stage.Code;
            }
            return "";
        }

        /// <summary>
        /// Any code that is not in the table, an incomplete one included, gives Failure.
        /// </summary>
        public static LevelNameEnum getStageName(string password)
        {
            foreach (StageInfo stage in stages)
            {
                // The comparison is exact and case-sensitive: "MOON" gives Level3Part7, while
                // "moon" or a null password matches nothing.
                if (stage.Code == password)
                    return stage.Name;
            }
            return LevelNameEnum.Failure;
        }

        /// <summary>
        /// Level1Part1 and Level1TowerTopSecret are the only stages in the table with the flag off.
        /// </summary>
        public static bool getCanGrab(LevelNameEnum name)
        {
            foreach (StageInfo stage in stages)
            {
                if (stage.Name == name)
                    return stage.CanGrab;
            }
            return false;
        }
    }
}
