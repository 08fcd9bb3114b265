namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
    /// <summary>
    /// Animation ids named in code; each value is an Animation id in Config.xml.
    /// </summary>
    public static class AnimationName
    {
        public const string DialogueBox = "DialogueBox";
        public const string WaterSplashing = "WaterSplashing";
    }
}
