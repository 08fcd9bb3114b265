/*
 * Plays one stage at a time. LoadContent builds a shared collision handler, the level, a camera
 * and one or two players, hands them to the level and warps it to the first stage. Each Update,
 * unless another screen has focus or covers this one, advances the level, lets each player pick up
 * whatever events it overlaps, moves the camera after the first player and animates the
 * backgrounds. It also restarts the stage once a dead player's reset timer runs out, and in speed
 * run mode it counts down the time limit. Draw runs three sprite batches: the backgrounds with
 * only the camera scale, the level through the camera offset, then the coin and time readouts on
 * top.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// Plays a stage: builds the level, its players and its camera, runs them every frame and
    /// draws them through the camera.
    /// </summary>
    public class GameplayScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// The time limit of each stage in speed run mode.
        /// </summary>
        private const int SPEED_RUN_MILLISECONDS = 180000;

        int playerCount;
        PlayerSelection playerSelection;
        LevelNameEnum firstStage;
        GameModeType gameModeType;
        /// <summary>
        /// The same handler goes to the Level and to every Player built in createPlayer, so the
        /// level and the players share it.
        /// </summary>
        CollisionHandler collisionHandler;
        Level level;
        Camera camera;
        List<Player> players;
        /// <summary>
        /// updateTimeLimit compares the level's name with this. Starting as Failure means the first
        /// timed stage with any other name fills the clock.
        /// </summary>
        LevelNameEnum timedStage = LevelNameEnum.Failure;

        #endregion

        #region Initialization

        /// <summary>
        /// Story mode, played by the king, or by the king and queen for two players.
        /// </summary>
        public GameplayScreen(int playerCount, LevelNameEnum stage)
            : this(playerCount, playerCount == 2 ? PlayerSelection.KingAndQueen : PlayerSelection.King, stage, GameModeType.StoryMode)
        {
        }

        /// <summary>
        /// Only stores the choices. The level and players are built in LoadContent, which needs
        /// ScreenManager's sprite sheet and maps.
        /// </summary>
        public GameplayScreen(int playerCount, PlayerSelection playerSelection, LevelNameEnum stage, GameModeType gameModeType)
        {
            this.playerCount = playerCount;
            this.playerSelection = playerSelection;
            this.firstStage = stage;
            this.gameModeType = gameModeType;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            collisionHandler = new CollisionHandler();
            level = new Level(ScreenManager.SpriteSheet, ScreenManager.mapDictionary, collisionHandler, gameModeType, this);
            camera = new Camera();
            players = new List<Player>();
            // King and queen: index 1 is the king and index 2 the queen. Otherwise there is a
            // single player at index 1, who is the queen only when Queen was picked.
            if (playerSelection == PlayerSelection.KingAndQueen)
            {
                players.Add(createPlayer(1, false));
                players.Add(createPlayer(2, true));
            }
            else
            {
                players.Add(createPlayer(1, playerSelection == PlayerSelection.Queen));
            }
            // players[0] is also the one the camera follows in Update.
            level.Player = players[0];
            level.Players = players;
            level.Camera = camera;
            level.setStage(new WarpLocation(firstStage, Vector2.Zero));
            // Loading can take long, so the elapsed time is reset so that the first gameplay frame
            // does not see the loading time as one huge step.
            ScreenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// The player at index 2 later reads PlayerIndex.Two in HandleInput. The hitbox is 16x23,
        /// and isQueen picks the standing animation and is also set on the player.
        /// </summary>
        private Player createPlayer(int playerIndex, bool isQueen)
        {
            Player player = new Player(Vector2.Zero, Color.White, ScreenManager.SpriteSheet, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None,
                Global.playerLayer, Animation.getAnimation(isQueen ? "QueenStanding" : "KingStanding"), new Rectangle(0, 0, 16, 23),
                new Vector2(8, 9), CollisionType.Impassable, true, true, true, Vector2.Zero, new Vector2(0, Global.accelerationY),
                new Vector2(Global.dragX, Global.dragY), new Vector2(Global.maxVelocityX, Global.maxVelocityY), collisionHandler,
                ScreenManager.Font, playerIndex, playerSelection);
            player.isQueen = isQueen;
            return player;
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passing false keeps this screen from fading out when the pause menu covers it; the
            // early return below still freezes it.
            base.Update(gameTime, otherScreenHasFocus, false);
            // The stage stops while the pause menu or a message box is over it.
            if (otherScreenHasFocus || coveredByOtherScreen)
                return;

            // Milliseconds is the 0-999 part of the frame time, so a 16 ms frame gives 16.
            int milliseconds = gameTime.ElapsedGameTime.Milliseconds;
            level.Update(gameTime);
            // Doors, exits, coins and hearts are handed to the player before its input, which
            // reads the warp set here.
            for (int i = 0; i < players.Count; i++)
            {
                checkOverlaps(players[i]);
            }
            camera.Update(players[0]);
            if (level.boss4 != null)
                level.boss4.Update(gameTime);
            updateBackgrounds(gameTime);

            for (int i = 0; i < players.Count; i++)
            {
                // The reset timer only advances while a player is dead. When any one player's
                // timer finishes, the stage restarts for all of them, and the return skips the
                // speed run countdown this frame.
                if (players[i].Health <= 0)
                {
                    TimerCustom resetTimer = players[i].Timers[(int)TimerNameType.RESET_TIMER];
                    resetTimer.Update(milliseconds);
                    if (resetTimer.Done)
                    {
                        resetTimer.Reset();
                        restartStage();
                        return;
                    }
                }
            }

            if (gameModeType == GameModeType.SpeedRunMode)
            {
                updateTimeLimit(milliseconds);
            }
        }

        /// <summary>
        /// Goes over a copy of the events, so removing a coin or heart from level.Events during the
        /// loop does not break the enumeration.
        /// </summary>
        private void checkOverlaps(Player player)
        {
            Rectangle box = player.HitboxWorld();
            List<Event> events = new List<Event>(level.Events);
            foreach (Event ev in events)
            {
                if (ev == null || !ev.Active || !box.Intersects(ev.HitboxWorld()))
                    continue;
                // Only offered while the player CanWarp; if several warps overlap, the last one in
                // the list wins.
                if (ev.WarpLocation != null && player.CanWarp)
                    player.WarpAvailable = ev.WarpLocation;
                if (ev.Type == EntityType.COIN)
                    level.addCoin(ev);
                else if (ev.Type == EntityType.HEART)
                    player.AddHealth(ev);
            }
        }

        /// <summary>
        /// The same as Retry Stage: back to this stage's start with full health.
        /// </summary>
        private void restartStage()
        {
            level.setStage(new WarpLocation(level.Name, Vector2.Zero));
            // The clock is refilled here as well, so a restart after a death or a timeout starts
            // with the full 180 seconds.
            level.RemainingTimeAsInt = SPEED_RUN_MILLISECONDS;
        }

        /// <summary>
        /// Example: 61500 ms left gives 61 seconds, which shows as "1:01". The Math.Max clamp shows
        /// 0:00 rather than a negative time on the frame the clock runs out.
        /// </summary>
        private void updateTimeLimit(int milliseconds)
        {
            // Each new stage starts with the full time.
            if (level.Name != timedStage)
            {
                // A restart keeps the same name, so no reset happens here; restartStage refills
                // the clock itself.
                timedStage = level.Name;
                level.RemainingTimeAsInt = SPEED_RUN_MILLISECONDS;
            }
            level.RemainingTimeAsInt -= milliseconds;
            if (level.RemainingTimeAsInt <= 0)
            {
                restartStage();
            }
            int seconds = Math.Max(0, level.RemainingTimeAsInt) / 1000;
            level.RemainingTime = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
        }

        private void updateBackgrounds(GameTime gameTime)
        {
            // reflectImage is animated here but drawn in the camera pass of Draw, not with the
            // other backgrounds.
            AnimatedSprite[] backgrounds = { level.backgroundImage, level.backgroundImageTiled, level.midgroundImage, level.backgroundMode7, level.reflectImage };
            foreach (AnimatedSprite background in backgrounds)
            {
                if (background != null)
                    background.Update(gameTime);
            }
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsPauseGame(ControllingPlayer))
            {
                // Returns before the players read input, so the press that opens the pause menu
                // does nothing in the stage. The menu is given the level.
                ScreenManager.AddScreen(new PauseMenuScreen(level), ControllingPlayer);
                return;
            }
            for (int i = 0; i < players.Count; i++)
            {
                // A player at index 2 reads PlayerIndex.Two; any other reads PlayerIndex.One.
                players[i].HandleInput(input, players[i].PlayerIndex == 2 ? PlayerIndex.Two : PlayerIndex.One);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(level.backgroundColor);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Matrix screenScale = Matrix.CreateScale(new Vector3(camera.Scale.X, camera.Scale.Y, 1));

            // Only the scale applies here, so these layers do not move with the camera offset.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null, screenScale);
            AnimatedSprite[] backgrounds = { level.backgroundImage, level.backgroundImageTiled, level.midgroundImage, level.backgroundMode7 };
            foreach (AnimatedSprite background in backgrounds)
            {
                if (background != null)
                    background.Draw(spriteBatch);
            }
            spriteBatch.End();

            // Translate by minus the offset, then scale. With an offset x of 100 and a scale of 4,
            // world x 120 lands at screen x 80.
            Matrix world = Matrix.CreateTranslation(new Vector3(-camera.offSet.X, -camera.offSet.Y, 0)) * screenScale;
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null, world);
            level.Draw(spriteBatch);
            if (level.reflectImage != null)
                level.reflectImage.Draw(spriteBatch);
            if (level.boss4 != null)
                level.boss4.Draw(spriteBatch);
            spriteBatch.End();

            // The readouts use the scale but not the offset, so they stay put: coins at (8,4) and
            // the speed run time under them at (8,16).
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null, screenScale);
            spriteBatch.DrawString(ScreenManager.Font, level.coinAmount, new Vector2(8, 4), Color.White);
            if (gameModeType == GameModeType.SpeedRunMode && level.RemainingTime != null)
                spriteBatch.DrawString(ScreenManager.Font, level.RemainingTime, new Vector2(8, 16), Color.White);
            spriteBatch.End();

            // At a TransitionAlpha of 0.25 the finished frame is darkened by 0.75.
            if (TransitionAlpha < 1f)
                ScreenManager.FadeBackBufferToBlack(1f - TransitionAlpha);
        }

        #endregion
    }
}
