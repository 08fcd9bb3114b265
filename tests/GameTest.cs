using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CurseOfTheCrescentIsleDX;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Base of every test class: runs the test body on the game's thread with an empty screen
    /// stack, feeds keys to screens and reaches the fields the screens keep to themselves.
    /// </summary>
    [Collection("Game")]
    public abstract class GameTest
    {
        /// <summary>
        /// One update at 60 a second.
        /// </summary>
        protected static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

        private readonly GameFixture fixture;
        protected readonly Keypad Pad = new Keypad();

        protected GameTest(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        protected ScreenManager Manager
        {
            get { return fixture.Manager; }
        }

        /// <summary>
        /// Runs the body on the game's thread, after taking every screen off and stopping sounds.
        /// </summary>
        protected void Play(Action body)
        {
            fixture.Run(() =>
            {
                foreach (GameScreen screen in Manager.GetScreens())
                {
                    Manager.RemoveScreen(screen);
                }
                ScreenManager.audioManager.StopAllSounds();
                body();
            });
        }

        #region Screens

        /// <summary>
        /// Makes one of the game's internal screens by its class name.
        /// </summary>
        protected static GameScreen Create(string name, params object[] args)
        {
            Type type = typeof(Game1).Assembly.GetType("CurseOfTheCrescentIsleDX.Screens." + name, true);
            return (GameScreen)Activator.CreateInstance(type, args);
        }

        protected GameScreen Add(GameScreen screen)
        {
            Manager.AddScreen(screen, PlayerIndex.One);
            return screen;
        }

        protected GameScreen Top
        {
            get { return Manager.GetScreens().Last(); }
        }

        protected bool Showing(string name)
        {
            return Manager.GetScreens().Any(s => s.GetType().Name == name);
        }

        /// <summary>
        /// A key pressed and let go, as one new press to the screen.
        /// </summary>
        protected void Press(GameScreen screen, Keys key, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                screen.HandleInput(Pad.Next(key));
                screen.HandleInput(Pad.Next());
            }
        }

        /// <summary>
        /// Lets time pass the way the game does, Update then Draw, without key presses (under
        /// Xvfb the real keyboard reads nothing). Stops early once done says so.
        /// </summary>
        protected void Pump(int frames, Func<bool> done = null)
        {
            for (int i = 0; i < frames && (done == null || !done()); i++)
            {
                Manager.Update(Frame);
                Manager.Draw(Frame);
            }
        }

        /// <summary>
        /// Reads a private field, looking up through the base classes.
        /// </summary>
        protected static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        #endregion

        #region Stages

        /// <summary>
        /// Puts a GameplayScreen on the stack as the loading screen does and returns its stage.
        /// </summary>
        protected Stage Start(LevelNameEnum name, PlayerSelection selection = PlayerSelection.King,
            GameModeType mode = GameModeType.StoryMode)
        {
            GameplayScreen screen = new GameplayScreen(1, selection, name, mode);
            Add(screen);
            return new Stage(screen, Pad);
        }

        /// <summary>
        /// A running stage: its screen, level and first player, driven a frame at a time.
        /// </summary>
        protected sealed class Stage
        {
            private readonly Keypad pad;

            public Stage(GameplayScreen screen, Keypad pad)
            {
                this.pad = pad;
                Screen = screen;
                Level = Field<Level>(screen, "level");
                Player = Field<List<Player>>(screen, "players")[0];
            }

            public GameplayScreen Screen { get; private set; }
            public Level Level { get; private set; }
            public Player Player { get; private set; }

            /// <summary>
            /// Frames of the game with these keys held: Update, then input, as the manager does.
            /// </summary>
            public void Step(int frames, params Keys[] keys)
            {
                for (int i = 0; i < frames; i++)
                {
                    Screen.Update(Frame, false, false);
                    Screen.HandleInput(pad.Next(keys));
                }
            }

            /// <summary>
            /// Steps until done or the frames run out; true when done was reached.
            /// </summary>
            public bool StepUntil(Func<bool> done, int frames, params Keys[] keys)
            {
                for (int i = 0; i < frames && !done(); i++)
                {
                    Step(1, keys);
                }
                return done();
            }

            /// <summary>
            /// Puts the player (sprite top-left) there, at rest.
            /// </summary>
            public void Place(float x, float y)
            {
                Player.Position = new Vector2(x, y);
                Player.DesiredPosition = Player.Position;
                Player.Velocity = Vector2.Zero;
            }

            public Event First(EntityType type)
            {
                return Level.Events.First(e => e != null && e.Type == type);
            }

            /// <summary>
            /// Puts the enemy on the floor under the player and lands the player on it; standing
            /// still there, the player must ride along with it.
            /// </summary>
            public Event StandOn(EntityType type)
            {
                Step(10);
                Rectangle feet = Player.HitboxWorld();
                Event enemy = First(type);
                enemy.Position = new Vector2(feet.X, feet.Bottom - 16);
                enemy.DesiredPosition = enemy.Position;
                Place(Player.Position.X, Player.Position.Y - 18);
                Assert.True(StepUntil(() => Player.standOnEnemy == enemy, 20), "did not land on the " + type);

                int offset = Player.HitboxWorld().X - enemy.HitboxWorld().X;
                Step(20);
                Assert.Same(enemy, Player.standOnEnemy);
                Assert.True(System.Math.Abs(Player.HitboxWorld().X - enemy.HitboxWorld().X - offset) <= 1,
                    "standing still on the " + type + " the player slid from " + offset + " to " +
                    (Player.HitboxWorld().X - enemy.HitboxWorld().X) + " pixels past it");
                return enemy;
            }
        }

        #endregion
    }

    /// <summary>
    /// The keyboard of player one, frame by frame: each Next moves this frame's keys to the last
    /// frame, so a key held over frames is a new press only on its first.
    /// </summary>
    public sealed class Keypad
    {
        private readonly InputState state = new InputState();

        public InputState Next(params Keys[] keys)
        {
            state.LastKeyboardStates[0] = state.CurrentKeyboardStates[0];
            state.CurrentKeyboardStates[0] = new KeyboardState(keys);
            return state;
        }
    }
}
