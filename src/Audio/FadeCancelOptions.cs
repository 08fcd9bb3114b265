using System.Linq;

namespace CurseOfTheCrescentIsleDX.Audio
{
    /// <summary>
    /// There are three options that can be used if
    /// clearing out current fade queue before new request is made
    /// Source - Cancel after current fade is done
    /// Target - Cancel after all queued fades are finished
    /// Current - Cancel current fade now, resume only from current volume
    /// </summary>
    public enum FadeCancelOptions
    {
        /// <summary>
        /// No values are given, so Source is 0 and is also the default of an unset
        /// FadeCancelOptions field.
        /// </summary>
        Source,
        Target,
        Current
    }
}
