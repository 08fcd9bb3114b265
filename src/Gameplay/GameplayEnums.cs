using System;
using System.Linq;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    /// <summary>
    /// Controls the states of pickup items
    /// </summary>
    public enum PickupGrabState
    {
        /// <summary>
        /// Values after 0 are single bits, so states combine with |: Thrown | Rebounding is 12. The
        /// enum has no [Flags], so ToString prints a combination as a number.
        /// </summary>
        NotGrabbedPickedUpThrownRebouding = 0,
        Grabbed = 1,
        PickedUp = 2,
        Thrown = 4,
        Rebounding = 8,
        ReturningToPlayer = 16
    }

    /// <summary>
    /// Name of each direction, always defaults to none so
    /// Only the facings that matter need be specified
    /// e.g. stalagmites if facing up then don't need to 
    /// specify other facings. 
    /// </summary>
    public enum Facing
    {
        /// <summary>
        /// default(Facing), like any zeroed field, is up (0), not none; none must be assigned
        /// explicitly. Because up to left run 0 to 3 in clockwise order, (f + 1) % 4 turns left (3)
        /// into up (0).
        /// </summary>
        none = -1,
        up = 0,
        right = 1,
        down = 2,
        left = 3,
    }

    public enum EntityType
    {
        /// <summary>
        /// EMPTY is 0, so an unset EntityType field is EMPTY. The underlying type is int, which
        /// lets members hold values above 65535 and the negative BOSS4.
        /// </summary>
        EMPTY = 0,          //completely empty
        TOWER_TILE = 1289,
        TOWER_TILE2 = 256,
        NORMAL = 0x4000,    //16384 - entities with eyes and body
        NORMAL_UNINITIALIZED = 0x4001, //16385 - a normal entity not yet activated
        BLANK = 0x55,       //85 - no eyes on these entities
        FIRE_HEAD = 0x611,  //1553 - Fire Type I, head - 3 shot at player
        FIRE_VERT_NECK = 0x691, //1681 - Fire Type I, vertical neck 
        COIN = 0xd21,       //3361
        COIN_DISAPPEARING_IMAGE = 0x10a8b, //68235
        DROPPING_BLOCK = 0x20c, //524 - drops after a period of time
        END_TILE = 0x3FFF,  //16383
        ICE_DUDE = 0x5,     //5 - shoots an ice projectile at player 
        CARFEE = 0x9,       //9 - walks towards player, vertically above player jumps 
        SHRINKER_GROWER = 0xA, //10 - only visible when growing or shrunk, switch between each
        SPIKY_MASHER_UP_DOWN = 0xF, //15 - faces the player and bounces up and down, that effect then marches towards you
        SPIKY_MASHER_LEFT_RIGHT = 0x11, //17 - faces the player and bounces left and right, that effect then marches towards you
        FIRE_FLIPPER = 0x90, //144 - Flips back and forth from one face to another
        MOBYM = 0x0101, //257 - Simple Enemy, Golden MobyM
        DRILL = 0x0281, //641 - Poison dripping
        GRAVITY_FLIPPER = 0x285, //645 - when near player, the have an even higher chance of flipping gravity
        GRAVITY_FLIPPER_IMAGE = 8675309,
        WOOD_MOBYM = 0x040F, //1039 - red variant of MobyM, doesn't move
        SHELL_SPITTER = 0x111, //273 - deadlier than other MobyMs, doesn't move, spitting slower
        HOURGLASS = 0x104, //260
        //Boss1
        SPIT_ROCK = 0x3FFE, //16382
        DRILLABLE_ROCK = 0x20D, //525
        BROKEN_ROCKS = 0x0295, //661
        BOSS1_CHIN = 0x3FFD, //16381
        BOSS1_EYE = 0x3FFC, //16380
        STALACTITE = 0x28F, //655
        STALACTITE_LEFT = 0x3FFB, //16379
        STALACTITE_RIGHT = 0x3FFA, //16378
        BOSS1 = 0x3FF9, //16377
        //Boss2
        VERTICAL_FIRE = 2844,
        SHOOTS_LEFT = 1810,
        SHOOTS_RIGHT = 1683,
        SHOOTS_LEFT_BLUE = 2590,
        SHOOTS_RIGHT_BLUE = 2462,
        HORIZONTAL_FIRE = 2972,
        SMOKE = 1045,
        BOSS2_STATE_1 = 0x3FF0, //16368
        BOSS2_STATE_2 = 0x3FEF, //16367
        BOSS2_STATE_3 = 0x3FEE, //16366
        BOSS2_STATE_4 = 0x181CD, //98765
        BOSS2_SHOT = 0x3FF8, //16376
        BOSS3 = 0x3FF7, //16375
        BOSS3_EYE = 0x3FF6, //16374
        BOSS4 = -1,
        TIME_STOPPED_ANIMATION = 0x3FF5, //16373
        //Boss Rush Entities
        CLOUD = 0xD, //13
        BIG_SHADOW = 0x1E95, //7829
        GHOST_MAN = 0xA28, //2600
        GHOST_WOMAN = 0xA29, //2601
        PINK_PETALS = 0x3FF4, //16372
        TAN_PETALS = 0x3FF3, //16371
        EXPLOSION = 0x3E80, //16000
        //Vishnu Kurma
        VISHNU_KURMA_1 = 0x260,
        VISHNU_KURMA_2 = 0x261,
        VISHNU_KURMA_3 = 0x262,
        VISHNU_KURMA_4 = 0x2E0,
        VISHNU_KURMA_5 = 0x2E1,
        VISHNU_KURMA_6 = 0x2E2,
        VISHNU_KURMA_7 = 0x360,
        VISHNU_KURMA_8 = 0x361,
        VISHNU_KURMA_9 = 0x362,
        VISHNU_KURMA_10 = 0x3E0,
        VISHNU_KURMA_11 = 0x3E1,
        VISHNU_KURMA_12 = 0x3E2,
        //Vishnu Narasimha
        VISHNU_NARASIMHA_1 = 2061,
        VISHNU_NARASIMHA_2 = 2062,
        VISHNU_NARASIMHA_3 = 2189,
        VISHNU_NARASIMHA_4 = 2190,
        VISHNU_NARASIMHA_5 = 2317,
        VISHNU_NARASIMHA_6 = 2318,
        VISHNU_MATSYA = 0x0501, //1281
        VISHNU_KURMA = 667,
        VISHNU_VARAHA = 996,
        /// <summary>
        /// This equals VISHNU_NARASIMHA_4 (2190). In the same way, LAST_STAGE_SPIKE,
        /// BOSS4_STALACTITE and DAMAGE_SPIKE1 are all 0x28A, and STALACTITE and DAMAGE_SPIKE4 are
        /// both 0x28F. A switch cannot have separate cases for equal values, and ToString may
        /// return either name.
        /// </summary>
        VISHNU_NARASIMHA = 2190,
        VINE_MIDDLE = 0x0711, //1809
        VINE_BOTTOM = 0x0791, //1937
        //Other entities:
        PEBBLE = 0x3FF2,
        BOSS2 = 0x3FF1,
        EARTH = 0x0B0F,
        MOON = 0x0C0F,
        GOD_PELLET = 77777,
        ADAM = 0x029F, //671
        BANJOMIKE = 0x0387, //903
        PARISH = 0x029E, //670
        REDGIRL = 0x029D, //669
        STEPH = 0x0320, //800
        GREENGIRL = 0x031F,
        MATCHSTICK = 0x031D,
        MYSTIC = 0x031E,
        RED_ATTENDANT = 0x041C,
        GREEN_GUY = 0x041D,
        DUDE_ATTENDANT = 0x041E,
        CYAN_LADY = 0x038A,
        KONRAD = 0x089F, //2207
        LINCOLN = 0x08A0, //2208
        WARLOCK = 0x810, //2064
        BUFFALO_DEMON = 0xA13, //2579
        RIGHT_HAND = 0x815,     
        LEFT_HAND = 0x916, //2326
        BOSS4_SHOT = 0x811, //2065
        BOSS4_SHOT_IMAGE = 90909090,
        BOSS4_LEG = 0xB19,
        LAST_STAGE_SPIKE = 0x28A,
        //Stage 6
        CHAKRAM = 0x212, //530
        LOTUS = 0x215, //533
        SHELL = 0x218, //536
        MACE = 0x21B, //539
        STONE_CHAKRAM = 0x211, //529
        STONE_LOTUS = 0x214, //532
        STONE_SHELL = 0x217, //535
        STONE_MACE = 0x21A, //538
        SET_CHAKRAM = 0x213, //531
        SET_LOTUS = 0x216, //534
        SET_SHELL = 0x219, //537
        SET_MACE = 0x21C, //540
        RAIN = 0x038F, //911
        GLASS_TILE = 0x0686,
        GLASS_TILE2 = 0x0590, //1424
        GLASS_TILE3 = 0x0591, //1425
        GLASS_TILE_UL1 = 0x0714, //1812
        GLASS_TILE_UR1 = 0x0715,
        GLASS_TILE_UL2 = 0x0716,
        GLASS_TILE_UR2 = 0x0717,
        GLASS_TILE_UL3 = 0x0718, //1816
        GLASS_TILE_UR3 = 0x0719,
        GLASS_TILE_LL1 = 0x0794,
        GLASS_TILE_LR1 = 0x0795,
        GLASS_TILE_LL2 = 0x0796,
        GLASS_TILE_LR2 = 0x0797,
        GLASS_TILE_LL3 = 0x0798, //1944
        GLASS_TILE_LR3 = 0x0799,
        ICE_CUBE_BLOCK = 0x78D, //1933
        //Stage 8 (Hide and Seek)
        BOSS4_STALACTITE = 0x28A,
        HEART = 0x119,
        FLOWING_RIGHT1 = 0x048F, //1167
        FLOWING_RIGHT2 = 0x0490, //1168
        FLOWING_LEFT1 = 0x0616, //1558
        FLOWING_LEFT2 = 0x0617, //1559
        FLOWING_DOWN1 = 0x0510, //1296
        FLOWING_DOWN2 = 0x0696, //1686
        //Water symbols used to draw dripping effect in stage 8
        WATER1 = 0x8D, //141
        WATER2 = 0x8E, //142
        WATER3 = 0x210, //528
        //Vishnu bonus stage
        V1 = 0x63, //99
        V2 = 0x64, //100
        V3 = 0x65, //101
        V4 = 0xE3, //227
        V5 = 0xE4, //228
        V6 = 0xE5, //229
        V7 = 0x163, //355
        V8 = 0x164, //356
        V9 = 0x165, //357
        V10 = 0x1E3, //483
        V11 = 0x1E4, //484
        V12 = 0x1E5, //485
        DAMAGE_SPIKE1 = 0x28A, //650
        DAMAGE_SPIKE2 = 0x28B, //651
        DAMAGE_SPIKE3 = 0x28D, //653
        DAMAGE_SPIKE4 = 0x28F, //655
        //Blue Doors
        BLUE_DOOR_UL = 0x299, //665
        BLUE_DOOR_UR = 0x29A, //666
        BLUE_DOOR_LL = 0x309, //777
        BLUE_DOOR_LR = 0x30A, //778
        //Blue Door Background clear
        BLUE_DOOR_CLEAR_UL = 0x1673, //5747
        BLUE_DOOR_CLEAR_UR = 0x1674, //5748
        BLUE_DOOR_CLEAR_LL = 0x16F3, //5875
        BLUE_DOOR_CLEAR_LR = 0x16F4, //5876
        //Red Doors
        RED_DOOR_UL = 0x181, //385
        RED_DOOR_UR = 0x182, //386
        RED_DOOR_LL = 0x191, //401
        RED_DOOR_LR = 0x192, //402
        //Red Water Effect Generator
        RED_WATER_1 = 0xA99, //2713
        RED_WATER_2 = 0xA9A, //2714
        RED_WATER_3 = 0xA9B, //2715
    }

    public enum EnemyState
    {
        /// <summary>
        /// States other than Normal are single bits starting at 0x10, so they combine with |:
        /// Frozen | Stunned is 0x30. The enum has no [Flags], so ToString prints a combination as a
        /// number.
        /// </summary>
        Normal = 0x00,
        Frozen = 0x10,
        Stunned = 0x20,
        Time_Stopped = 0x40,
        EyeHurt = 0x80,
        Lerping = 0x100,
        Dying = 0x200
    }
}
