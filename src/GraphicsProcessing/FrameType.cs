namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
    /// <summary>
    /// The named rectangles of Config.xml's NonTileFrames, one member per Frame id (the ids are
    /// parsed case-sensitively, so the names must match exactly).
    /// </summary>
    public enum FrameType
    {
        KingStandFrame,
        KingWalkFrame1,
        KingWalkFrame2,
        KingJumpFrame,
        KingFallFrame,
        KingCarryFrame1,
        KingCarryFrame2,
        KingCarryJumpFrame,
        KingCarryFallFrame,
        KingRideFrame,
        KingClimbFrame1,
        KingClimbFrame2,
        KingPickupFrame,
        QueenStandFrame,
        QueenWalkFrame1,
        QueenWalkFrame2,
        QueenJumpFrame,
        QueenFallFrame,
        QueenCarryFrame1,
        QueenCarryFrame2,
        QueenCarryJumpFrame,
        QueenCarryFallFrame,
        QueenRideFrame,
        QueenClimbFrame1,
        QueenClimbFrame2,
        QueenPickupFrame,
        DialogueBoxFrame,
        WaterSplashFrame1,
        WaterSplashFrame2,
        Boss1Frame,
        Boss2Frame,
        Boss3Frame,
        Boss4Frame,
        BuffaloHeadFrame1,
        BuffaloHeadFrame2,
        Background9Frame,
        TitleFrame
    }
}
