using System;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.ScreenManagerGroup
{
    /// <summary>
    /// One layer of the screen stack: a menu, a popup, a stage. The ScreenManager updates and draws
    /// it, fades it on and off, and gives it input while it is the top active screen.
    /// </summary>
    public abstract class GameScreen
    {
        #region Fields

        private bool isPopup = false;
        private TimeSpan transitionOnTime = TimeSpan.Zero;
        private TimeSpan transitionOffTime = TimeSpan.Zero;
        // 1 is fully off (invisible), 0 is fully on; a new screen starts off.
        private float transitionPosition = 1f;
        private ScreenState screenState = ScreenState.TransitionOn;
        private bool isExiting = false;
        private bool otherScreenHasFocus;
        private ScreenManager screenManager;
        private PlayerIndex? controllingPlayer;

        #endregion

        #region Properties

        /// <summary>
        /// A popup is drawn over the screens beneath it, which stay visible (and are not told they
        /// are covered).
        /// </summary>
        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }

        /// <summary>
        /// How long fading on takes. Zero means it appears at once.
        /// </summary>
        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }

        /// <summary>
        /// How long fading off takes. Zero means ExitScreen removes it at once.
        /// </summary>
        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }

        /// <summary>
        /// 1 when fully on, 0 when fully off; multiply draw colours by it to fade.
        /// </summary>
        public float TransitionAlpha
        {
            get { return 1f - transitionPosition; }
        }

        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }

        /// <summary>
        /// Set by ExitScreen; the screen fades off and then removes itself.
        /// </summary>
        public bool IsExiting
        {
            get { return isExiting; }
            protected internal set { isExiting = value; }
        }

        /// <summary>
        /// True while it is fading on or fully on and no screen above it has the input.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn || screenState == ScreenState.Active);
            }
        }

        /// <summary>
        /// The manager this screen was added to; null until AddScreen.
        /// </summary>
        public ScreenManager ScreenManager
        {
            get { return screenManager; }
            internal set { screenManager = value; }
        }

        /// <summary>
        /// The player whose input this screen reads, or null to read every player.
        /// </summary>
        public PlayerIndex? ControllingPlayer
        {
            get { return controllingPlayer; }
            internal set { controllingPlayer = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Called once, when the screen is added to a manager whose content is loaded (or when
        /// the manager loads, for screens added before that).
        /// </summary>
        public virtual void LoadContent() { }

        /// <summary>
        /// Called when the screen leaves the manager.
        /// </summary>
        public virtual void UnloadContent() { }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Moves the transition along. Called every frame, covered or not; only the top active
        /// screen gets HandleInput as well.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (isExiting)
            {
                // Fading out for good; once fully off it leaves the manager.
                screenState = ScreenState.TransitionOff;
                if (!StepTransition(gameTime, transitionOffTime, 1))
                {
                    screenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                // Another screen took over: fade off, then sit hidden until it is uncovered.
                if (StepTransition(gameTime, transitionOffTime, 1))
                {
                    screenState = ScreenState.TransitionOff;
                }
                else
                {
                    screenState = ScreenState.Hidden;
                }
            }
            else
            {
                if (StepTransition(gameTime, transitionOnTime, -1))
                {
                    screenState = ScreenState.TransitionOn;
                }
                else
                {
                    screenState = ScreenState.Active;
                }
            }
        }

        /// <summary>
        /// Moves transitionPosition toward 0 (direction -1) or 1 (direction 1). Returns true while
        /// it is still on the way.
        /// </summary>
        private bool StepTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float step;
            if (time == TimeSpan.Zero)
            {
                step = 1f;
            }
            else
            {
                step = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            }

            transitionPosition += step * direction;

            if ((direction < 0 && transitionPosition <= 0) || (direction > 0 && transitionPosition >= 1))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only called while this is the top active screen.
        /// </summary>
        public virtual void HandleInput(InputState input) { }

        /// <summary>
        /// Called every frame unless the screen is hidden. Each screen begins and ends its own
        /// SpriteBatch.
        /// </summary>
        public virtual void Draw(GameTime gameTime) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fades the screen off and then removes it; with no off time it goes at once.
        /// </summary>
        public void ExitScreen()
        {
            if (transitionOffTime == TimeSpan.Zero)
            {
                if (screenManager != null)
                {
                    screenManager.RemoveScreen(this);
                }
            }
            else
            {
                isExiting = true;
            }
        }

        #endregion
    }
}
