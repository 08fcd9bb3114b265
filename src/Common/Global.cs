using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;

namespace CurseOfTheCrescentIsleDX.Common
{
    /// <summary>
    /// Settings read from Config.xml (with defaults for when it is missing) and the game's
    /// constants: movement values, key and button bindings.
    /// </summary>
    public static class Global
    {
        #region Config.xml settings

        public static int ScreenWidth = 1280;
        public static int ScreenHeight = 720;
        public static Vector3 CameraScale = new Vector3(4, 4, 1);
        public static int TileSizeX = 16;
        public static int TileSizeY = 16;
        public static int EntityPoolSize = 4096;
        public static int EventPoolSize = 512;
        public static List<int> PassableTiles = new List<int>();
        public static List<int> PlatformTiles = new List<int>();
        public static Dictionary<string, List<string>> cutsceneDictionary = new Dictionary<string, List<string>>();
        public static Dictionary<FrameType, Frame> frameDictionary = new Dictionary<FrameType, Frame>();
        public static Dictionary<string, List<string>> animationDictionary = new Dictionary<string, List<string>>();

        #endregion

        #region Movement

        // Pixels and seconds at 60 updates a second. Walking settles near 100 pixels a second,
        // running near 150, and a held jump rises a little over three tiles.
        public static int walkSpeed = 10;
        public static float runSpeed = 50;
        public static int jumpSpeed = 80;
        public static float runningJumpSpeed = 100;
        public static float accelerationY = 1000;
        public static float dragX = 0.91f;
        public static float dragXRunning = 0.91f;
        public static float dragY = 1f;
        public static float maxVelocityX = 110;
        public static float maxVelocityXRunning = 150;
        public static float maxVelocityY = 360;

        #endregion

        #region Bindings

        public static Keys jumpKeyPlayer1 = Keys.Z, pickupKeyPlayer1 = Keys.C, throwKeyPlayer1 = Keys.X;
        public static Keys upKeyPlayer1 = Keys.Up, downKeyPlayer1 = Keys.Down, leftKeyPlayer1 = Keys.Left, rightKeyPlayer1 = Keys.Right;
        public static Keys jumpKeyPlayer2 = Keys.J, pickupKeyPlayer2 = Keys.L, throwKeyPlayer2 = Keys.K;
        public static Keys upKeyPlayer2 = Keys.W, downKeyPlayer2 = Keys.S, leftKeyPlayer2 = Keys.A, rightKeyPlayer2 = Keys.D;

        public static Buttons jumpButtonPlayer1 = Buttons.A, pickupButtonPlayer1 = Buttons.B, throwButtonPlayer1 = Buttons.X;
        public static Buttons upButtonPlayer1 = Buttons.DPadUp, upButton2Player1 = Buttons.LeftThumbstickUp;
        public static Buttons downButtonPlayer1 = Buttons.DPadDown, downButton2Player1 = Buttons.LeftThumbstickDown;
        public static Buttons leftButtonPlayer1 = Buttons.LeftThumbstickLeft, leftButton2Player1 = Buttons.DPadLeft;
        public static Buttons rightButtonPlayer1 = Buttons.LeftThumbstickRight, rightButton2Player1 = Buttons.DPadRight;
        public static Buttons jumpButtonPlayer2 = Buttons.A, pickupButtonPlayer2 = Buttons.B, throwButtonPlayer2 = Buttons.X;
        public static Buttons upButtonPlayer2 = Buttons.DPadUp, upButton2Player2 = Buttons.LeftThumbstickUp;
        public static Buttons downButtonPlayer2 = Buttons.DPadDown, downButton2Player2 = Buttons.LeftThumbstickDown;
        public static Buttons leftButtonPlayer2 = Buttons.LeftThumbstickLeft, leftButton2Player2 = Buttons.DPadLeft;
        public static Buttons rightButtonPlayer2 = Buttons.LeftThumbstickRight, rightButton2Player2 = Buttons.DPadRight;

        #endregion

        public const float ONE_PIXEL_SCALED = 0.0625f;
        public static float playerLayer = 0.2f;
        /// <summary>
        /// Whether the current stage allows riding enemies; set by Level.setStage.
        /// </summary>
        public static bool canGrab = false;
        public static bool debug = false;

        public static bool isWaterTile(EntityType type)
        {
            return type == EntityType.WATER1 || type == EntityType.WATER2 || type == EntityType.WATER3;
        }

        public static bool isDoorTile(EntityType type)
        {
            switch (type)
            {
                case EntityType.RED_DOOR_UL:
                case EntityType.RED_DOOR_UR:
                case EntityType.RED_DOOR_LL:
                case EntityType.RED_DOOR_LR:
                case EntityType.BLUE_DOOR_UL:
                case EntityType.BLUE_DOOR_UR:
                case EntityType.BLUE_DOOR_LL:
                case EntityType.BLUE_DOOR_LR:
                case EntityType.BLUE_DOOR_CLEAR_UL:
                case EntityType.BLUE_DOOR_CLEAR_UR:
                case EntityType.BLUE_DOOR_CLEAR_LL:
                case EntityType.BLUE_DOOR_CLEAR_LR:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Word-wraps text to the box less its padding and splits the lines into pages that fit
        /// its height. Each page is one string with its lines joined by newlines.
        /// </summary>
        public static List<string> fitTextToTextbox(SpriteFont font, Rectangle box, Vector2 padding, Vector2 scale, string text)
        {
            float maxWidth = box.Width - padding.X * 2;
            int linesPerPage = System.Math.Max(1, (int)((box.Height - padding.Y * 2) / (font.LineSpacing * scale.Y)));
            List<string> pages = new List<string>();
            string page = "", line = "";
            int lineCount = 0;
            foreach (string word in text.Split(' '))
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && font.MeasureString(candidate).X * scale.X > maxWidth)
                {
                    page = lineCount == 0 ? line : page + "\n" + line;
                    lineCount++;
                    if (lineCount == linesPerPage)
                    {
                        pages.Add(page);
                        page = "";
                        lineCount = 0;
                    }
                    line = word;
                }
                else
                {
                    line = candidate;
                }
            }
            page = lineCount == 0 ? line : page + "\n" + line;
            pages.Add(page);
            return pages;
        }
    }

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
        SPIN_SUB_TIMER,
        /// <summary>
        /// Player keeps 32 timers, so these take free slots below 32 that no other player timer
        /// uses.
        /// </summary>
        SPIKE_HURT = 7,
        SHOW_DIALOGUE_TIMER = 8,
        RESET_TIMER = 9,
        SKIP_DIALOGUE_TIMER = 10,
        DELAY_REMOVE = 11,
        LAST_STAGE_LANDED = 12,
        ANIM_TIMER = 13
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
