using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using CurseOfTheCrescentIsleDX;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using Xunit;

// Game1 fills static dictionaries once, so the whole run shares one game, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// The one Game1 of the run, made as Program makes it and run for one frame (Initialize and
    /// LoadContent). OpenGL answers only on the thread that made the window, so the game lives
    /// on its own thread and each test runs its body there through Run.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;

        public Game1 Game { get; private set; }
        public ScreenManager Manager { get; private set; }

        public GameFixture()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Start();

            Run(() =>
            {
                Game = new Game1();
                Game.RunOneFrame();
                foreach (object component in Game.Components)
                {
                    if (component is ScreenManager)
                    {
                        Manager = (ScreenManager)component;
                    }
                }
            });
        }

        /// <summary>
        /// Runs the body on the game's thread and rethrows what it threw.
        /// </summary>
        public void Run(Action body)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        body();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                error.Throw();
            }
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
