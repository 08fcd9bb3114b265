namespace CurseOfTheCrescentIsleDX.Common
{
    /// <summary>
    /// For correctly setting weapon and timer pause times
    /// </summary>
    public enum TimerNameType
    {        
        //Timer Names
        FORCED_JUMP_TIMER_NAME = 0,
        FREEZE_TIMER_NAME = 1,
        /// <summary>
        /// Members without a value count up from the one before, so BREAK_TIMER is 2 and
        /// BOSS4_SHOT_TIMER is 21.
        /// </summary>
        BREAK_TIMER,
        RIPPLE_TIMER,
        VINE_WIGGLE_TIMER,
        INFLATE_TIMER,
        HIT_INVINCIBLE_TIMER,
        DEATH_TIMER_NAME,
        WAIT_TIMER_NAME,
        MOVE_TIMER_NAME,
        CIRCLE_TIMER,
        STUN_TIMER,
        SPIT_TIMER,
        WAIT_BOSS_TIMER,
        RAIN_TIMER,
        FLASH_TIMER,
        SHOOT_FIRE_TIMER_NAME,
        LIFE_TIMER,
        SCALE_TIMER,
        SCALE_AND_STOP_TIMER,
        SQUISH_TIMER,
        BOSS4_SHOT_TIMER,
        /// <summary>
        /// This shares the value 16 with SHOOT_FIRE_TIMER_NAME, so the two compare equal and
        /// collide when used as keys.
        /// </summary>
        INVINCIBLE_GRAV_FLIP_TIMER = 16,
        /// <summary>
        /// Counting restarts at 22 here, so the members after it run from 23 to SPIN_SUB_TIMER at
        /// 31.
        /// </summary>
        JUMP_TIMER_NAME = 22,
        PICKUP_TIMER_NAME,
        CLIMB_TIMER_NAME,
        UNDERWATER_TIMER_NAME,
        TALKING_TIMER,
        SWITCHING_STAGE_TIMER,
        GRAVITY_FLIPPER_TIMER,
        THROW_SAFETY_TIMER,
        SPIN_TIMER,
        SPIN_SUB_TIMER
    }

    /// <summary>
    /// For entity manager safe remove
    /// </summary>
    public interface Resettable
    {
        /// <summary>
        /// resets entity to default state
        /// </summary>
        void SoftReset();

        /// <summary>
        /// false if not active and needs to be updated
        /// </summary>
        bool isActive();
    }

    public enum GameModeType
    {
        StoryMode = 0,
        BossRushMode = 1,
        SpeedRunMode = 2
    }

    /// <summary>
    /// enum for simple case player selection for transition to next screen
    /// </summary>
    public enum PlayerSelection
    {
        King = 0,
        Queen = 1,
        KingAndQueen = 2
    }
}
