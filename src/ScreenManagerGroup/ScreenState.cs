namespace CurseOfTheCrescentIsleDX.ScreenManagerGroup
{
    /// <summary>
    /// Where a screen is in its life on the manager's stack.
    /// </summary>
    public enum ScreenState
    {
        /// <summary>
        /// Fading in; it already takes input when it is on top.
        /// </summary>
        TransitionOn,
        Active,
        /// <summary>
        /// Fading out, because it is exiting or another screen now covers it.
        /// </summary>
        TransitionOff,
        /// <summary>
        /// Fully covered; the manager neither draws it nor gives it input.
        /// </summary>
        Hidden
    }
}
