namespace CurseOfTheCrescentIsleDX.Common
{
    /// <summary>
    /// Counts milliseconds up to a maximum. A new timer starts at zero, so it is not done until
    /// it has been updated for MaxMilliseconds.
    /// </summary>
    public class TimerCustom
    {
        private int currentMilliseconds;
        private ushort maxMilliseconds;

        public TimerCustom(ushort maxMilliseconds)
        {
            this.maxMilliseconds = maxMilliseconds;
            currentMilliseconds = 0;
        }

        public int CurrentMilliseconds
        {
            get { return currentMilliseconds; }
            set { currentMilliseconds = value; }
        }

        public ushort MaxMilliseconds
        {
            get { return maxMilliseconds; }
            set { maxMilliseconds = value; }
        }

        public bool Done
        {
            get { return currentMilliseconds >= maxMilliseconds; }
        }

        public void Update(int elapsedMilliseconds)
        {
            // Counting stops at the maximum so a long frame does not overshoot.
            currentMilliseconds += elapsedMilliseconds;
            if (currentMilliseconds > maxMilliseconds)
                currentMilliseconds = maxMilliseconds;
        }

        public void Reset()
        {
            currentMilliseconds = 0;
        }

        public void ForceComplete()
        {
            currentMilliseconds = maxMilliseconds;
        }

        /// <summary>
        /// A timer with a maximum of 0 counts as fully done.
        /// </summary>
        public float PercentDone()
        {
            if (maxMilliseconds == 0)
                return 1f;
            return (float)currentMilliseconds / maxMilliseconds;
        }
    }
}
