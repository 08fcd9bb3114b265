/*
 * Holds one loaded stage of the game. Its parts are a tile grid built from a tile-map XML
 * document, a list of pooled events, the players and at most one active boss, and it runs their
 * per-frame update and draw. A WarpLocation passed to the public setStage picks the map. The
 * private setStage then resets all per-stage state, reads tile layers and objects, flags tiles by
 * how they must be updated, starts the music and places the players. Update and Draw cull the grid
 * to a window around camera.offSet, while side lists keep chosen tiles and events updated or drawn
 * wherever the camera is. Player, Camera and Players must be assigned before the first setStage,
 * and setStage must run before Update or Draw, because the grid, the lists and the freeze queue
 * are created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.Gameplay.Effects;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay.States;
using CurseOfTheCrescentIsleDX.Collision;
using System.Xml;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;


namespace CurseOfTheCrescentIsleDX.LevelProcessing
{
    /// <summary>
    /// setStage rebuilds this object's contents in place, so the same instance moves from stage to
    /// stage. Tiles and events come from the PoolManager, which is soft-reset on each load before
    /// new entities are taken from it.
    /// </summary>
    public class Level
    {
        private int levelNumber;
        private string songName = "";
        /// <summary>
        /// Shared random source for the camera-shake jitter in Update and for picking which queued
        /// water tile shows its frozen look next.
        /// </summary>
        public Random rand = new Random();
        /// <summary>
        /// Tint last applied to the grid by TurnColor, which compares against it to skip
        /// repainting. setStage puts it back to White on every load.
        /// </summary>
        public Color color = Color.White;
        /// <summary>
        /// Jitter amplitude in pixels per axis, added to camera.offSet each frame while the shake
        /// runs. With a value of 3 the offsets range from -3 to 2, because Random.Next excludes its
        /// upper bound.
        /// </summary>
        public Vector2 shakeValue = Vector2.Zero;
        /// <summary>
        /// Text for the coin counter, always rebuilt as "x" plus numCoins plus one if a coin was
        /// picked up in this stage. For example, numCoins 2 with a pickup gives "x3".
        /// </summary>
        public string coinAmount = "x0";

        int remainingLevelTime;
        public string remainingLevelTimeAsString;          //This is just how the time is displayed in the dash timer. Not to be confused with remainingLevelTime above, this is the actual time in an integer

        public int RemainingTimeAsInt
        {
            get { return remainingLevelTime; }
            set { remainingLevelTime = value; }
        }

        /// <summary>
        /// Stage grid indexed [column, row] and sized width by height in setStage; a null cell is
        /// empty. After loading it holds only the last complete tile layer read from the map.
        /// </summary>
        Entity[,] tiles;
        /// <summary>
        /// Tiles updated in Update and drawn in Draw every frame, wherever the camera is. The grid
        /// loops skip any tile in this list so it is handled once. Removals go through
        /// AlwaysRenderTilesRemoveList so this list is not changed while Update walks it.
        /// </summary>
        List<Entity> alwaysRenderTiles;
        /// <summary>
        /// Per-cell flags set once at the end of setStage. updateIfOnScreenTiles marks tiles that
        /// Update advances while in view after the first frame. updateWaterTiles marks water and
        /// fire tiles, which get a wider update band and are drawn last.
        /// </summary>
        bool[,] updateIfOnScreenTiles, updateWaterTiles;
        private bool turnOffLevelSounds;
        /// <summary>
        /// Tiles whose gid is 256, kept out of the grid. Update advances them every frame and Draw
        /// draws them first, before the culled grid.
        /// </summary>
        private List<Entity> alwaysRenderTilesPrevious;
        /// <summary>
        /// Tiles queued to leave alwaysRenderTiles. Update applies the queue after its
        /// always-render loop and then clears it.
        /// </summary>
        private List<Entity> alwaysRenderTilesRemoveList;
        /// <summary>
        /// Events drawn every frame before the players and then skipped in Draw's main event pass.
        /// They also stay in events, so they are still updated there.
        /// </summary>
        private List<Event> alwaysRenderEventsPrevious;

        private string seconds = "";
        private int secondsInt = -1, lastSeconds = -1;

        public bool TurnOffLevelSounds
        {
            get { return turnOffLevelSounds; }
            set { turnOffLevelSounds = value; }
        }
        public bool RenderClouds
        {
            get { return renderClouds; }
            set { renderClouds = value; }
        }
        public List<Entity> AlwaysRenderTiles
        {
            get { return alwaysRenderTiles; }
            set { alwaysRenderTiles = value; }
        }
        public List<Entity> AlwaysRenderTilesRemoveList
        {
            get { return alwaysRenderTilesRemoveList; }
            set { alwaysRenderTilesRemoveList = value; }
        }
        /// <summary>
        /// Map size in tiles, parsed as ushort, so a width or height attribute above 65535 makes
        /// ushort.Parse throw.
        /// </summary>
        ushort width, height;

        public int Width
        {
            get { return width; }
        }
        public int Height
        {
            get { return height; }
        }

        bool renderClouds;

        /// <summary>
        /// Paces the freeze queue: each time it completes, Update shows the frozen look on a few
        /// queued tiles.
        /// </summary>
        private TimerCustom freezeAnimationTimer;
        /// <summary>
        /// Paces TransitionOffStage tile steps. It starts at 80 ms, and GoBlackOneTileAtATime
        /// lowers it to 16 ms.
        /// </summary>
        private TimerCustom transitionTimer;
        /// <summary>
        /// Counts completed transition ticks since the last setStage. GoBlackOneTileAtATime
        /// blackens this many tiles per tick.
        /// </summary>
        private uint transitionIterations = 0;
        GameModeType gameModeType;
        List<Event> events;
        List<Player> players;
        Player player;
        Camera camera;
        public Camera Camera
        {
            get { return camera; }
            set { camera = value; }
        }
        public CollisionHandler CollisionHandler
        {
            get { return collisionHandler; }
        }
        LevelNameEnum name;
        public LevelNameEnum Name
        {
            get { return name; }
            set { name = value; }
        }
        PoolManager poolManager;
        Dictionary<LevelNameEnum, XmlDocument> mapDictionary;
        XmlDocument map;
        GameplayScreen gameplayScreen;
        CollisionHandler collisionHandler;

        /// <summary>
        /// Shared tiles that getTile returns for cells outside the map, repositioned on each call.
        /// </summary>
        Entity solidBlockTile, passableBlockTile;

        public AnimatedSprite backgroundImage;
        public AnimatedSprite backgroundImageTiled;
        public AnimatedSprite midgroundImage;
        public AnimatedSprite backgroundMode7;
        public AnimatedSprite reflectImage;
        public Color backgroundColor;
        public bool AllStonesSet;
        public WarpLocation afterStageWarpLocation;
        /// <summary>
        /// A MaxMilliseconds of 0 means no shake is running; Update applies jitter only while it is
        /// above 0.
        /// </summary>
        private TimerCustom shakeTimer;
        bool logCamera;
        public bool hideDoor = false;

        /// <summary>
        /// Per-stage bosses, all cleared on each load. setStage creates at most one of them, chosen
        /// by level name.
        /// </summary>
        Boss1 boss1;
        public Boss2Part1 boss2;
        Boss3 boss3;
        public Boss4 boss4;

        /// <summary>
        /// numCoins counts coins banked from stages already left. pickedUpCoin marks a pickup in
        /// the current stage and is added to numCoins only when the public setStage moves to a
        /// differently named level.
        /// </summary>
        public int numCoins;
        public bool pickedUpCoin = false;        
        /// <summary>
        /// Cleared on each load. The first Update afterwards advances every grid tile across the
        /// whole map once and then sets it.
        /// </summary>
        public bool updatedOnce = false;
        /// <summary>
        /// Tile windows written by Update, switchDoorAnimations and TransitionOffStage. Because
        /// they are fields, each of those calls overwrites the values the others left.
        /// </summary>
        int minX = 0, maxX = 0, minY = 0, maxY = 0, waterMinX = 0, waterMaxX = 0, waterMinY = 0, waterMaxY = 0;
        WarpLocation startPosition;
        /// <summary>
        /// Tile coordinates waiting to show the frozen look. cascadeFreezing fills it, Update
        /// drains it a few entries at a time, and checkForFreezingEnemyCollision scans it. It is
        /// created in setStage, so Update needs a stage loaded first.
        /// </summary>
        private List<Vector2> freezeQueue;

        /// <summary>
        /// Only wires up shared services and builds the out-of-map tiles and the timers; the grid,
        /// lists and freeze queue stay null until setStage. Both edge tiles get a hitbox one tile
        /// wide and five tiles tall. The shake and freeze timers start at 32 ms and the transition
        /// timer at 80 ms.
        /// </summary>
        public Level(Texture2D texture, Dictionary<LevelNameEnum, XmlDocument> mapDictionary, CollisionHandler collisionHandler, GameModeType gameModeType , GameplayScreen gameplayScreen)
        {
            this.gameplayScreen = gameplayScreen;
            this.gameModeType = gameModeType;
            players = new List<Player>();
            poolManager = new CurseOfTheCrescentIsleDX.Common.PoolManager( texture , collisionHandler);
            this.mapDictionary = mapDictionary;
            this.levelNumber = 0;
            this.collisionHandler = collisionHandler;
            shakeTimer = new TimerCustom(32);
            solidBlockTile = new Entity(Vector2.Zero, Color.White, null, 0.0f, Vector2.Zero, Vector2.Zero, SpriteEffects.None, 0f, Animation.getAnimation("0"), new Rectangle(0, 0, Global.TileSizeX, Global.TileSizeY * 5), Vector2.Zero, CollisionType.Impassable, false, true, false);
            solidBlockTile.Type = EntityType.END_TILE;

            passableBlockTile = new Entity(Vector2.Zero, Color.White, null, 0.0f, Vector2.Zero, Vector2.Zero, SpriteEffects.None, 0f, Animation.getAnimation("0"), new Rectangle(0, 0, Global.TileSizeX, Global.TileSizeY * 5), Vector2.Zero, CollisionType.Passable, false, true, false);

            freezeAnimationTimer = new TimerCustom(32);
            transitionTimer = new TimerCustom(5 * 16);
            
        }
        public string RemainingTime
        {
            set { remainingLevelTimeAsString = value; }
            get { return remainingLevelTimeAsString; }
        }
        /// <summary>
        /// Advances only the grid tiles inside the camera window; events, players, bosses, the
        /// freeze queue and the shake are left as they are. Unlike Update it ignores the per-cell
        /// flags and alwaysRenderTiles, so every non-null tile in range is updated.
        /// </summary>
        public void UpdateTilesOnly(GameTime gameTime)
        {
            Vector2 offsetTilePosition = convertPositionToTilePosition(camera.offSet);
            int cullLeft = (int)offsetTilePosition.X;
            // The window starts at the camera's tile and spans the screen's width in tiles divided
            // by the zoom, plus 2 columns. For example, a 320-pixel screen with 16-pixel tiles at
            // scale 1 gives 20 + 2 = 22 columns. Rows start one above the camera's row.
            int cullRight = (int)offsetTilePosition.X + (int)(Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 2;

            int cullTop = (int)offsetTilePosition.Y - 1;
            int cullBottom = (int)offsetTilePosition.Y + (int)(Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 2;

            // Clamping keeps the loop indexes inside tiles. A camera offset left of or above the
            // map gives a negative start, which is raised to 0.
            if (cullLeft < 0)
                cullLeft = 0;

            if (cullRight > width)
                cullRight = width;

            if (cullTop < 0)
                cullTop = 0;

            if (cullBottom > height)
                cullBottom = height;
            for (int i = cullLeft; i < cullRight; i++)
            {
                for (int j = cullTop; j < cullBottom; j++)
                {
                    
                    Entity tile = tiles[i, j];
                    if (tile != null)
                        tile.Update(gameTime);
                }
            }

        }

        /// <summary>
        /// Runs one frame of the stage in a fixed order. It computes the view and water windows,
        /// advances the freeze queue, and updates grid tiles, always-render tiles, events and
        /// players. It then applies the camera shake, updates the active boss and polls
        /// level-specific triggers. setStage must have run first.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            {

                Vector2 offsetTilePosition = convertPositionToTilePosition(camera.offSet);
                minX = (int)offsetTilePosition.X;
                maxX = (int)offsetTilePosition.X + (int)(Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 2;

                minY = (int)offsetTilePosition.Y - 1;
                maxY = (int)offsetTilePosition.Y + (int)(Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 2;

                if (minX < 0)
                    minX = 0;

                if (maxX > width)
                    maxX = width;

                if (minY < 0)
                    minY = 0;

                if (maxY > height)
                    maxY = height;

                // Water and fire tiles use a wider band of 5 extra columns and 3 extra rows on
                // each side of the view, so those tiles just outside the screen keep being
                // updated.
                waterMinX = (int)offsetTilePosition.X - 5;
                waterMaxX = (int)offsetTilePosition.X + (int)(Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 5;

                waterMinY = (int)offsetTilePosition.Y - 3;
                waterMaxY = (int)offsetTilePosition.Y + (int)(Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 3;

                if (waterMinX < 0)
                    waterMinX = 0;

                if (waterMaxX > width)
                    waterMaxX = width;

                if (waterMinY < 0)
                    waterMinY = 0;

                if (waterMaxY > height)
                    waterMaxY = height;




                    // This timer runs every frame, even with an empty queue; see the ForceComplete
                    // below.
                    freezeAnimationTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                int tilesToFreezePerTick;
                // With more than 20 tiles queued, 6 are converted per tick instead of 2. For
                // example, with 60 queued, seven ticks of 6 bring it to 18, then nine ticks of 2
                // empty it, 16 ticks in all.
                if (freezeQueue.Count > 20)
                    tilesToFreezePerTick = 6;
                else
                    tilesToFreezePerTick = 2;
                if (freezeAnimationTimer.Done)
                {
                    freezeAnimationTimer.Reset();
                    for (int i = 0; i < tilesToFreezePerTick; i++)
                    {
                        if (freezeQueue.Count <= 0)
                            break;
                        // Picking a random entry makes the ice appear in scattered order rather
                        // than the order cascadeFreezing queued it.
                        int index = rand.Next(0, freezeQueue.Count);
                        Entity tile = getTile((int)freezeQueue[index].X, (int)freezeQueue[index].Y);
                        if (tile != null)
                        {
                            
                            // The frozen look is the animation "1933" with a scale of 0.875. The
                            // tile was already made impassable when cascadeFreezing queued it.
                            tile.SwitchAnimation("1933");
                            tile.Scale = new Vector2(.875f, .875f);
                            
                        }
                        // The entry is removed whether or not a tile was found, so a cell emptied
                        // since it was queued does not stay in the queue.
                        freezeQueue.Remove(freezeQueue[index]);
                    }
                    // Forcing the timer done while the queue is empty lets newly queued tiles
                    // start converting on the next Update instead of after a full 32 ms. While
                    // idle, each frame resets the timer, finds nothing, and forces it done again.
                    if (freezeQueue.Count == 0)
                        freezeAnimationTimer.ForceComplete();
                }

                int tilesUpdatedFirstPass = 0;
                // On the first frame after a load, every non-null grid tile across the whole map
                // is updated once, not only the visible ones. Always-render tiles are skipped
                // because they are updated below. Testing Count first avoids scanning the list for
                // every cell when it is empty.
                if (!updatedOnce)
                {
                    minX = 0;
                    minY = 0;

                    maxX = width;
                    maxY = height;
                    updatedOnce = true;
                    for (int i = minX; i < maxX; i++)
                    {
                        for (int j = minY; j < maxY; j++)
                        {
                            if (tiles[i, j] != null)
                            {
                                if ((alwaysRenderTiles.Count == 0 || !alwaysRenderTiles.Contains(tiles[i, j])))
                                {
                                    tiles[i, j].Update(gameTime);
                                    tilesUpdatedFirstPass++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // From then on, only tiles flagged updateIfOnScreen and inside the view window
                    // are updated here. Unflagged, non-water grid tiles are not advanced by Update
                    // again, though Draw still draws them.
                    for (int i = minX; i < maxX; i++)
                    {
                        for (int j = minY; j < maxY; j++)
                        {
                            if (updateIfOnScreenTiles[i, j] && tiles[i, j] != null)
                            {
                                tiles[i, j].Update(gameTime);
                            }
                        }
                    }
                }
                // Water-flagged tiles in the wider band are updated every frame, again skipping
                // any tile that alwaysRenderTiles already updates.
                for (int i = waterMinX; i < waterMaxX; i++)
                {
                    for (int j = waterMinY; j < waterMaxY; j++)
                    {
                        if (updateWaterTiles[i, j] && tiles[i, j] != null)
                        {
                            if (alwaysRenderTiles.Count == 0 || !alwaysRenderTiles.Contains(tiles[i, j]))
                            {
                                tiles[i, j].Update(gameTime);
                            }
                            

                        }
                    }
                }
                // Always-render tiles are updated every frame regardless of position, so they
                // advance even far off-screen.
                for (int i = 0; i < alwaysRenderTiles.Count; i++)
                {
                    alwaysRenderTiles[i].Update(gameTime);
                }
                // Deferred removals are applied only after the loop above, so a tile that asks to
                // leave the list during its own Update does not change the list mid-iteration.
                for (int i = 0; i < alwaysRenderTilesRemoveList.Count; i++)
                {
                    alwaysRenderTiles.Remove(alwaysRenderTilesRemoveList[i]);
                }
                if (alwaysRenderTilesRemoveList.Count > 0)
                {
                    alwaysRenderTilesRemoveList.Clear();
                }

                for (int i = 0; i < alwaysRenderTilesPrevious.Count; i++)
                {
                    alwaysRenderTilesPrevious[i].Update(gameTime);
                }

                // Each non-null event is updated unless it is also in alwaysRenderTilesPrevious.
                // Events held in alwaysRenderEventsPrevious are not filtered here, so they get
                // their single update in this loop.
                for (int i = 0; i < events.Count; i++)
                {
                    if (events[i] != null)
                    {
                        if (alwaysRenderTilesPrevious.Count == 0 || (alwaysRenderTilesPrevious.Count > 0 && !alwaysRenderTilesPrevious.Contains(events[i])))
                        {
                            events[i].Update(gameTime);
                        }
                    }
                }


                // Every player is updated each frame after the tiles and events, so players act
                // against this frame's state of those entities.
                for (int i = 0; i < players.Count; i++)
                {
                    players[i].Update(gameTime);
                }

                // The shake is active while MaxMilliseconds is above 0. Jitter for each axis is
                // drawn from [-shakeValue, shakeValue), and Random.Next(0, 0) returns 0, so a zero
                // amplitude moves nothing.
                if (shakeTimer.MaxMilliseconds > 0)
                {
                    Vector2 randomShake = new Vector2(rand.Next((int)-shakeValue.X, (int)shakeValue.X), rand.Next((int)-shakeValue.Y, (int)shakeValue.Y));

                    // When the timer runs out, the amplitude and duration are cleared and the
                    // camera offset is restored. setStage uses this by arming a 32 ms
                    // zero-amplitude shake, which therefore ends with camera.ResetOffset.
                    if (shakeTimer.Done)
                    {
                        shakeValue = Vector2.Zero;
                        shakeTimer.Reset();
                        shakeTimer.MaxMilliseconds = 0;
                        camera.ResetOffset();
                    }
                    else
                    {
                        shakeTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
                        camera.offSet = new Vector2(camera.offSet.X + randomShake.X, camera.offSet.Y + randomShake.Y);
                    }
                }

                // At most one boss is updated: the first non-null of boss1, boss2 and boss3,
                // checked in that order.
                if (boss1 != null)
                    boss1.Update(gameTime);
                else if (boss2 != null)
                {
                    boss2.Update(gameTime);
                }
                else if (boss3 != null)
                    boss3.Update(gameTime);

                
                // On Level1TowerTopSecret, the blue door tiles are made visible again on every
                // frame in which the player is not talking.
                if (name == LevelNameEnum.Level1TowerTopSecret)
                {
                    if (!player.Talking)
                    {
                        SetBlueTilesVisible(true);
                    }
                }

                else if (songName == "3 - Ruined City (Intro)" && !ScreenManager.audioManager.IsSoundActive(songName, true) && !ScreenManager.audioManager.IsSoundActive("4 - Ruined City", true) && !turnOffLevelSounds)
                {
                    // When the map's song is the Ruined City intro, this starts the loop track
                    // once neither track is active and level sounds are not turned off. setStage
                    // preloads the loop but starts only the intro, so this poll hands over from
                    // one to the other.
                    ScreenManager.audioManager.PlaySound("4 - Ruined City", .5f, 0f, 0, true, true, 1);
                }

            }
        }

        /// <summary>
        /// Draws in this submission order: gid-256 tiles, culled non-water grid tiles, always-drawn
        /// events, players, the active boss, the remaining events, always-render tiles, and finally
        /// water and fire tiles. The grid window here is a fixed 22 columns by 14 rows from the
        /// camera's tile, with no extra row above and no allowance for camera.Scale.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            Vector2 offsetTilePosition = convertPositionToTilePosition(camera.offSet);

            int cullLeft = (int)offsetTilePosition.X;
            int cullRight = (int)offsetTilePosition.X + 22;

            int cullTop = (int)offsetTilePosition.Y;
            int cullBottom = (int)offsetTilePosition.Y + 14;

            if (cullLeft < 0)
                cullLeft = 0;

            if (cullRight > width)
                cullRight = width;

            if (cullTop < 0)
                cullTop = 0;

            if (cullBottom > height)
                cullBottom = height;

            int tilesRendered = 0;
            int eventsRendered = 0;

            for (int i = 0; i < this.alwaysRenderTilesPrevious.Count; i++)
            {
               this.alwaysRenderTilesPrevious[i].Draw(spriteBatch);
                tilesRendered++;
            }

            for (int i = cullLeft; i < cullRight; i++)
            {
                for (int j = cullTop; j < cullBottom; j++)
                {
                    // Water-flagged cells are left for the final pass, and always-render tiles are
                    // skipped because they are drawn later. Each tile is therefore drawn at most
                    // once.
                    if (tiles[i, j] != null && !(updateWaterTiles[i, j]))
                    {
                        if (alwaysRenderTiles.Count == 0 || (alwaysRenderTiles.Count > 0 && !alwaysRenderTiles.Contains(tiles[i, j])))
                        {
                            tiles[i, j].Draw(spriteBatch);
                            tilesRendered++;
                        }
                    }
                }
            }

            for (int i = 0; i < alwaysRenderEventsPrevious.Count; i++)
            {
                alwaysRenderEventsPrevious[i].Draw(spriteBatch);
                eventsRendered++;
            }





                // Players are drawn after the always-drawn events and before the boss and the
                // other events.
                for (int i = 0; i < players.Count; i++)
                {
                    players[i].Draw(spriteBatch);
                    eventsRendered++;
                }
            
            if (boss1 != null)
                boss1.Draw(spriteBatch);
            else if (boss2 != null)
                boss2.Draw(spriteBatch);
            else if (boss3 != null)
                boss3.Draw(spriteBatch);

            if (events != null)
            {
                for (int i = 0; i < events.Count; i++)
                {
                    if (events[i] != null)
                    {
                        // Events already drawn through alwaysRenderEventsPrevious are skipped so
                        // they are not drawn twice.
                        if (alwaysRenderEventsPrevious.Count == 0 || (alwaysRenderEventsPrevious.Count > 0 && !alwaysRenderEventsPrevious.Contains(events[i])))
                        {
                            events[i].Draw(spriteBatch);
                            eventsRendered++;
                        }
                        
                    }
                }
            }
            for (int i = 0; i < alwaysRenderTiles.Count; i++)
            {
                alwaysRenderTiles[i].Draw(spriteBatch);
                tilesRendered++;
            }


            for (int i = cullLeft; i < cullRight; i++)
            {
                for (int j = cullTop; j < cullBottom; j++)
                {
                    
                    // Water and fire tiles are drawn last within the same fixed window, after
                    // everything else.
                    if (updateWaterTiles[i, j] && tiles[i,j] != null)
                    {
                        tiles[i, j].Draw(spriteBatch);
                        tilesRendered++;
                    }
                }
            }
        }




        public Player Player
        {
            get { return player; }
            set { player = value; }
        }

        public List<Event> Events
        {
            get { return events; }
        }
        public List<Player> Players
        {
            get { return players; }
            set { players = value; }
        }



        public WarpLocation StartPosition
        {
            get { return startPosition; }
            set { startPosition = value; }
        }

        /// <summary>
        /// Moves the level to a warp target. The map is reloaded through the ScreenManager only
        /// when the target level name differs from the current one. Otherwise the last loaded
        /// document is rebuilt, which still fully resets the stage.
        /// </summary>
        public void setStage(WarpLocation warpLocation)
        {
            if (warpLocation.LevelName != name)
                gameplayScreen.ScreenManager.LoadLevel(warpLocation.LevelName.ToString());
            XmlDocument document = gameplayScreen.ScreenManager.stage;
            this.startPosition = warpLocation;
            // A coin picked up in the stage being left is banked only when changing to another
            // level. Reloading the same level loses it, because the private setStage clears
            // pickedUpCoin. For example, with numCoins 1, a coin taken, and a warp elsewhere,
            // numCoins becomes 2.
            if (name != warpLocation.LevelName && pickedUpCoin)
            {
                numCoins++;
            }
            // name must be updated before the rebuild below, because boss creation, music choice
            // and the heart scale there all test it.
            this.name = warpLocation.LevelName;

            setStage(document, camera);
            // A tile position of (0, 0) means the map's start tile is used, which the rebuild
            // already applied. Any other value moves player, converted from tiles to pixels; the
            // other entries in players keep their start-tile spots.
            if (warpLocation.Tileposition != Vector2.Zero)
            {
                player.Position = convertTilePositionToPosition(warpLocation.Tileposition);
                player.DesiredPosition = player.Position;
            }

            // Grabbing is enabled or disabled according to the new level's name.
            Global.canGrab = CurseOfTheCrescentIsleDX.LevelProcessing.LevelTransitionManager.getCanGrab(name);
        }

        private string extractVariable(XmlDocument document, string elementName)
        {
            string value = document.SelectSingleNode("//map[@width]").ToString();
            return value;
        }

        /// <summary>
        /// Rebuilds the whole stage from a map document. In order, it resets per-stage state,
        /// parses size and music, reads tile layers, reads objects and their properties, creates a
        /// boss, starts music, flags tiles for updating and settles the camera. The player and pool
        /// resets come first so pooled entities are free to reuse, and events is recreated before
        /// objects are read because spawnEvent appends to it.
        /// </summary>
        private void setStage(XmlDocument map, Camera camera)
        {
            player.SoftReset();
            for (int i = 0; i < players.Count; i++)
            {
                players[i].SoftReset();
            }


            poolManager.SoftReset();
            


            renderClouds = false;

            this.backgroundImage = null;
            this.backgroundImageTiled = null;
            this.backgroundMode7 = null;
            this.midgroundImage = null;
            this.reflectImage = null;
            this.backgroundColor = Color.Black;
            this.AllStonesSet = false;
            this.afterStageWarpLocation = null;
            // Clears any running shake, then arms a 32 ms shake with zero amplitude. When it runs
            // out, Update calls camera.ResetOffset, which puts the camera offset back shortly
            // after the stage starts.
            shake();
            shakeTimer.Reset();
            shakeTimer.MaxMilliseconds = 32;
            hideDoor = false;
            freezeQueue = new List<Vector2>();


            pickedUpCoin = false;
            // pickedUpCoin has just been cleared, so this shows numCoins alone.
            coinAmount = "x" + (numCoins + Convert.ToInt32(pickedUpCoin));

            updatedOnce = false;


            transitionTimer.Reset();
            transitionIterations = 0;
            turnOffLevelSounds = false;



            // Size is read from the root map element's width and height attributes, both counted
            // in tiles.
            width = ushort.Parse(map.SelectSingleNode(@"/map").Attributes["width"].Value.ToString());
            height = ushort.Parse(map.SelectSingleNode(@"/map").Attributes["height"].Value.ToString());

            // Only the first property under /map/properties is read, whatever its name, and its
            // value is taken as the song name. A map without that property gets an empty name and
            // so no music.
            if (map.SelectSingleNode(@"/map/properties/property") != null && map.SelectSingleNode(@"/map/properties/property").Attributes != null && map.SelectSingleNode(@"/map/properties/property").Attributes["value"] != null)
            {
                songName = map.SelectSingleNode(@"/map/properties/property").Attributes["value"].Value.ToString();
            }
            else
            {
                songName = "";
            }

            // This map value is replaced by the boss theme, so the boss-theme branch below also
            // applies to it.
            if (songName == "Final Boss WIP")
                songName = "7 - Boss Theme";
            // The camera is given the map size in tiles for its limits before any player position
            // is set.
            camera.updateMaximums(new Vector2(width, height));



            // All grids and lists are created fresh for each stage, so nothing from the previous
            // stage is kept. The capacities are only starting sizes; the lists grow as needed.
            tiles = new Entity[width, height];
            updateIfOnScreenTiles = new bool[width, height];
            updateWaterTiles = new bool[width, height];
            alwaysRenderTiles = new List<Entity>(200);
            alwaysRenderTilesPrevious = new List<Entity>(100);
            alwaysRenderTilesRemoveList = new List<Entity>(200);
            alwaysRenderEventsPrevious = new List<Event>(100);
            events = new List<Event>(500);



            XmlElement root = map.DocumentElement;
            // Tile nodes from every layer come back in document order, one per cell, row by row.
            // tileIndex maps to a cell: with width 100, index 250 is column 50, row 2.
            XmlNodeList tilesDom = root.SelectNodes(@"/map/layer/data/tile");
            int tileIndex = 0;
            Entity[,] layerTiles = new Entity[width, height];
            foreach (XmlNode tileDom in tilesDom)
            {
                int colVal = tileIndex % width;
                int rowVal = tileIndex / width;
                

                string gid = tileDom.Attributes["gid"].Value.ToString();
                // gid 256 tiles go to alwaysRenderTilesPrevious and never enter the grid. gid 0 is
                // an empty cell. Any other gid is parsed as the numeric value of EntityType, and
                // that entity is taken from the pool at the cell's pixel position.
                if (gid == "256")
                {
                    Entity tile = poolManager.getAvailableEntity(new Vector2(colVal * Global.TileSizeX, rowVal * Global.TileSizeY), (EntityType)Enum.Parse(typeof(EntityType), gid), this);
                    alwaysRenderTilesPrevious.Add(tile);
                }
                else if (gid != "0")
                {
                    Entity tile = poolManager.getAvailableEntity(new Vector2(colVal * Global.TileSizeX, rowVal * Global.TileSizeY), (EntityType)Enum.Parse(typeof(EntityType), gid), this);
                    layerTiles[colVal, rowVal] = tile;
                }

                tileIndex++;


                if (tileIndex == width * height)
                {
                    //at the end of a layer reset the index back to 0 so that the next layer starts again at the first tile; the finished layer becomes the level's tiles
                    tileIndex = 0;
                    tiles = layerTiles;
                    // Each finished layer replaces the previous one in tiles. Tiles taken for
                    // earlier layers are not kept in the grid, and a trailing partial layer never
                    // reaches it.
                    layerTiles = new Entity[width, height];

                }
            }
            System.Console.WriteLine("stage size" + (width * height));







            // Each object becomes a pooled event at its x and y. Properties attached to the object
            // then configure that event or set stage-wide options.
            XmlNodeList objectDom = root.SelectNodes(@"/map/objectgroup/object");
            
            {
                foreach (XmlNode objectNode in objectDom)
                {
                    string id;
                    if (objectNode.Attributes["gid"] == null)
                    {
                        id = "128"; //player position
                    }

                    else
                    {
                        id = objectNode.Attributes["gid"].Value.ToString();
                    }

                    // The id is parsed to EntityType the same way as tile gids, so any numeric id
                    // is accepted.
                    EntityType entityType = (EntityType)Enum.Parse(typeof(EntityType), id);
                    {
                        int xVal = Int32.Parse(objectNode.Attributes["x"].Value.ToString());
                        int yVal = Int32.Parse(objectNode.Attributes["y"].Value.ToString());
                        // Shifts the event up one tile height from the object's y, which this map
                        // format gives at the bottom edge of tile objects.
                        yVal -= Global.TileSizeY;
                        Event ev = poolManager.getAvailableEvent(new Vector2(xVal, yVal), entityType, this);
                        if (objectNode.HasChildNodes)
                        {
                            // The object's first child is read as its properties element, and each
                            // child of that is a property with name and value attributes. Order
                            // matters, because a playerCount that drops the event stops the
                            // remaining properties from being read.
                            XmlNode childDom = objectNode.FirstChild;
                            XmlNodeList childDoms = childDom.ChildNodes;
                            foreach (XmlNode child in childDoms)
                            {
                                if (ev == null)
                                    break;
                                string propertyName = child.Attributes["name"].Value.ToString();
                                switch (propertyName)
                                {
                                    // Spawns twelve petal events, six pink and six tan, at the
                                    // object's point, each with its own target scale, rotation
                                    // speed and layer. spawnEvent already adds them to events.
                                    // They are also added to alwaysRenderEventsPrevious so Draw
                                    // renders them before the players wherever the camera is.
                                    case "lotusSpawner":
                                        Event ev2 = spawnEvent(new Vector2(xVal, yVal), EntityType.PINK_PETALS);
                                        ev2.TargetScale = new Vector2(2f);
                                        ev2.RotateAmount = MathHelper.ToRadians(1f);
                                        ev2.Layer = 0.813f;
                                        ev2.Position = new Vector2(ev2.Position.X - 16, ev2.Position.Y - 16);
                                        
                                        Event ev3 = spawnEvent(new Vector2(xVal, yVal), EntityType.PINK_PETALS);
                                        ev3.TargetScale = new Vector2(2f);
                                        ev3.RotateAmount = MathHelper.ToRadians(-1f);
                                        ev3.Layer = 0.812f;
                                        ev3.Position = new Vector2(ev3.Position.X - 16, ev3.Position.Y - 16);
                                        
                                        Event ev4 = spawnEvent(new Vector2(xVal, yVal), EntityType.PINK_PETALS);
                                        ev4.TargetScale = new Vector2(4f);
                                        ev4.RotateAmount = MathHelper.ToRadians(0.1f);
                                        ev4.Layer = 0.816f;
                                        // ev4 to ev7 copy ev3's already shifted position, so they
                                        // share its -16, -16 offset from the object point.
                                        ev4.Position = new Vector2(ev3.Position.X, ev3.Position.Y);
                                        
                                        Event ev5 = spawnEvent(new Vector2(xVal, yVal), EntityType.PINK_PETALS);
                                        ev5.TargetScale = new Vector2(3f);
                                        ev5.RotateAmount = MathHelper.ToRadians(-0.15f);
                                        ev5.Layer = 0.815f;
                                        ev5.Position = new Vector2(ev3.Position.X, ev3.Position.Y);
                                        
                                        Event ev6 = spawnEvent(new Vector2(xVal, yVal), EntityType.PINK_PETALS);
                                        ev6.TargetScale = new Vector2(1.5f);
                                        ev6.RotateAmount = MathHelper.ToRadians(2f);
                                        ev6.Layer = 0.811f;
                                        ev6.Position = new Vector2(ev3.Position.X, ev3.Position.Y);
                                        
                                        Event ev7 = spawnEvent(new Vector2(xVal, yVal), EntityType.PINK_PETALS);
                                        ev7.TargetScale = new Vector2(1f);
                                        ev7.RotateAmount = MathHelper.ToRadians(3f);
                                        ev7.Layer = 0.81f;
                                        ev7.Position = new Vector2(ev3.Position.X, ev3.Position.Y);

                                        Event ev8 = spawnEvent(new Vector2(xVal, yVal), EntityType.TAN_PETALS);
                                        ev8.TargetScale = new Vector2(2f);
                                        ev8.RotateAmount = MathHelper.ToRadians(1f);
                                        ev8.Layer = 0.821f;
                                        // The tan petals are offset from ev2's shifted position.
                                        // So ev8 to ev10 end up 48 pixels up and left of the
                                        // object point, and ev11 to ev13 end up 40 pixels.
                                        ev8.Position = new Vector2(ev2.Position.X - 32, ev2.Position.Y - 32);
                                        
                                        Event ev9 = spawnEvent(new Vector2(xVal, yVal), EntityType.TAN_PETALS);
                                        ev9.TargetScale = new Vector2(2f);
                                        ev9.RotateAmount = MathHelper.ToRadians(-1f);
                                        ev9.Layer = 0.8211f;
                                        ev9.Position = new Vector2(ev2.Position.X - 32, ev2.Position.Y - 32);
                                        
                                        Event ev10 = spawnEvent(new Vector2(xVal, yVal), EntityType.TAN_PETALS);
                                        ev10.TargetScale = new Vector2(1f);
                                        ev10.RotateAmount = MathHelper.ToRadians(-1f);
                                        ev10.Layer = 0.82111f;
                                        ev10.Position = new Vector2(ev2.Position.X - 32, ev2.Position.Y - 32);
                                        
                                        Event ev11 = spawnEvent(new Vector2(xVal, yVal), EntityType.TAN_PETALS);
                                        ev11.TargetScale = new Vector2(1.5f);
                                        ev11.RotateAmount = MathHelper.ToRadians(-1.5f);
                                        ev11.Layer = 0.821111f;
                                        ev11.Position = new Vector2(ev2.Position.X - 24, ev2.Position.Y - 24);
                                        
                                        Event ev12 = spawnEvent(new Vector2(xVal, yVal), EntityType.TAN_PETALS);
                                        ev12.TargetScale = new Vector2(3f);
                                        ev12.RotateAmount = MathHelper.ToRadians(0.2f);
                                        ev12.Layer = 0.85f;
                                        ev12.Position = new Vector2(ev2.Position.X - 24, ev2.Position.Y - 24);
                                        
                                        Event ev13 = spawnEvent(new Vector2(xVal, yVal), EntityType.TAN_PETALS);
                                        ev13.TargetScale = new Vector2(4f);
                                        ev13.RotateAmount = MathHelper.ToRadians(-0.1f);
                                        ev13.Layer = 0.851f;
                                        ev13.Position = new Vector2(ev2.Position.X - 24, ev2.Position.Y - 24);

                                        // These overwrite the 3 and 4 set just above, so ev12 and
                                        // ev13 end with target scales 2.1 and 2.2.
                                        ev12.TargetScale = new Vector2(2.1f);
                                        ev13.TargetScale = new Vector2(2.2f);
                                        alwaysRenderEventsPrevious.Add(ev2);
                                        alwaysRenderEventsPrevious.Add(ev3);
                                        alwaysRenderEventsPrevious.Add(ev4);
                                        alwaysRenderEventsPrevious.Add(ev5);

                                        alwaysRenderEventsPrevious.Add(ev6);
                                        alwaysRenderEventsPrevious.Add(ev7);
                                        alwaysRenderEventsPrevious.Add(ev8);
                                        alwaysRenderEventsPrevious.Add(ev9);

                                        alwaysRenderEventsPrevious.Add(ev10);
                                        alwaysRenderEventsPrevious.Add(ev11);
                                        alwaysRenderEventsPrevious.Add(ev12);
                                        alwaysRenderEventsPrevious.Add(ev13);
                                        // The draw list is sorted with Event's own comparison once
                                        // the whole batch is added.
                                        alwaysRenderEventsPrevious.Sort();
                                        break;
                                    case "scale":
                                        // The value must be an integer, because int.Parse rejects
                                        // a decimal. The hitbox is set to a fixed 32 by 32
                                        // whatever the scale.
                                        ev.Scale = new Vector2(int.Parse(child.Attributes["value"].Value.ToString()), int.Parse(child.Attributes["value"].Value.ToString()));
                                        ev.hitbox = new Rectangle(0, 0, 32, 32);
                                        break;
                                    case "shootsFire":
                                        break;
                                    case "autoTalker":
                                        player.TalkingTo = ev;
                                        player.Talking = true;
                                        break;
                                    case "dialogue":
                                        ev.Dialogue = child.Attributes["value"].Value.ToString();
                                        break;
                                    case "shaking":
                                        // Starts a 40000 ms shake of up to 3 pixels per axis
                                        // without logging the camera offset. Because the duration
                                        // is a ushort, no shake can last longer than 65535 ms.
                                        ushort shakeDuration = 40000;
                                        int shakeXAmt = 3, shakeYAmt = 3;
                                        shake(shakeDuration, shakeXAmt, shakeYAmt, false);
                                        break;
                                    case "renderClouds":
                                        renderClouds = true;
                                        break;
                                    case "hideDoor":
                                        hideDoor = true;
                                        break;
                                        
                                    // "Black" maps to the very dark blue (0, 0, 33) rather than
                                    // pure black. An unknown name leaves the Black set at the
                                    // start of the load.
                                    case "backgroundColor":
                                        string colors = child.Attributes["value"].Value.ToString();
                                        switch (colors)
                                        {
                                            case "SkyBlue":
                                                this.backgroundColor = Color.SkyBlue;
                                                break;
                                            case "White":
                                                this.backgroundColor = Color.White;
                                                break;
                                            case "Black":
                                                this.backgroundColor = new Color(0, 0, 33);
                                                break;
                                        }
                                        break;
                                    case "warpTo":
                                        // The value is "LevelName,x,y", parsed by
                                        // processWarpToProperty into the event's warp target.
                                        ev.WarpLocation = processWarpToProperty(child.Attributes["value"].Value.ToString());
                                        break;
                                    case "startTile":
                                        // Places each player at the start tile, spaced 32 pixels
                                        // apart along x and raised 16 pixels. The start-tile event
                                        // itself is kept out of events below.
                                        ev.StartTile = true;
                                        for (int playerCount = 0; playerCount < players.Count; playerCount++)
                                        {
                                            players[playerCount].Position = new Vector2(xVal + playerCount * 32, yVal - 16);
                                        }
                                        break;
                                    case "endTile":
                                        ev.EndTile = true;
                                        break;
                                    case "backgroundImage":
                                        // Background layers are built from the player's texture
                                        // using the named animation. Layer 1 puts them behind
                                        // sprites drawn at lower layer values.
                                        backgroundImage = new AnimatedSprite(Vector2.Zero, player.Texture, Animation.getAnimation(child.Attributes["value"].Value.ToString()));
                                        backgroundImage.Layer = 1;
                                        break;
                                    case "backgroundImageTiled":
                                        backgroundImageTiled = new AnimatedSprite(Vector2.Zero, player.Texture, Animation.getAnimation(child.Attributes["value"].Value.ToString()));
                                        backgroundImageTiled.Layer = 1;
                                        break;
                                    case "midgroundImage":
                                        midgroundImage = new AnimatedSprite(Vector2.Zero, player.Texture, Animation.getAnimation(child.Attributes["value"].Value.ToString()));
                                        midgroundImage.Layer = 0.9f;
                                        break;
                                    case "backgroundMode7":
                                        backgroundMode7 = new AnimatedSprite(Vector2.Zero, player.Texture, Animation.getAnimation(child.Attributes["value"].Value.ToString()));
                                        backgroundMode7.Layer = 1;
                                        break;
                                    case "reflectImage":
                                        // The value is "animation,x,y". The sprite is tinted a
                                        // semi-transparent grey at layer 0.81.
                                        string reflectInfoString = child.Attributes["value"].Value.ToString();
                                        string[] reflectInfoStringArray = reflectInfoString.Split(',');
                                        reflectImage = new AnimatedSprite(new Vector2(int.Parse(reflectInfoStringArray[1]), int.Parse(reflectInfoStringArray[2])), player.Texture, Animation.getAnimation(reflectInfoStringArray[0]));
                                        reflectImage.Layer = 0.81f;
                                        reflectImage.Color = new Color(200, 200, 200, 100);
                                        break;
                                    case "facing":
                                        // Any value other than "left" makes the event face right.
                                        if (child.Attributes["value"].Value.ToString() == "left")
                                            ev.Facing = Facing.left;
                                        else
                                            ev.Facing = Facing.right;
                                        break;
                                    case "allStonesSet":
                                        AllStonesSet = true;
                                        break;
                                    case "afterStageWarpLocation":
                                        afterStageWarpLocation = processWarpToProperty(child.Attributes["value"].Value.ToString());
                                        break;
                                    case "gravity":
                                        // Multiplies the event's acceleration by an integer factor
                                        // and records the product as OriginalAcceleration. For
                                        // example, a factor of -1 reverses it.
                                        ev.Acceleration *= int.Parse(child.Attributes["value"].Value.ToString());
                                        ev.OriginalAcceleration = ev.Acceleration;
                                        break;
                                    case "layer":
                                        // Parsed as double and narrowed to float for the event's
                                        // draw layer.
                                        ev.Layer = (float)double.Parse(child.Attributes["value"].Value.ToString());
                                        break;
                                    case "playerCount":
                                        int requiredPlayerCount = int.Parse(child.Attributes["value"].Value.ToString());
                                        // Setting ev to null drops this event from the level when
                                        // fewer players are present than the property asks for;
                                        // properties after this one in the same object are then
                                        // not read.
                                        if (players.Count < requiredPlayerCount)
                                            ev = null;
                                        break;
                                }
                            }
                        }
                        // Start-tile events are not added to events. Events with dialogue text, or
                        // whose type name contains VISHNU, also go to alwaysRenderEventsPrevious
                        // so they are drawn wherever the camera is.
                        if (ev != null)
                        {
                            if (!ev.StartTile)
                                events.Add(ev);
                            if (ev != null && ev.Dialogue != null && ev.Dialogue != "" || ev != null && ev.Type.ToString().Contains("VISHNU"))
                            {
                                alwaysRenderEventsPrevious.Add(ev);
                            }
                        }
                    }
                }
            }
            System.Console.WriteLine("Event count:" + events.Count);

            if (hideDoor)
            {
                // A map with the hideDoor property starts with the blue door tiles hidden, after
                // the grid is fully built.
                SetBlueTilesVisible(false);

            }
            // Bosses are cleared on every load, and at most one is created, chosen by the level
            // name. Positions are given in tiles; for example, boss2 starts at column 56, row 7.
            boss1 = null;
            boss2 = null;
            boss3 = null;
            boss4 = null;
            if (name == LevelNameEnum.Level1BottomBossRoom || name == LevelNameEnum.BossRoom1 )
            {
                this.boss1 = new Boss1(new Vector2(0 * Global.TileSizeX, 11 * Global.TileSizeY), Vector2.Zero, Color.White, player.Texture, 0f, new Vector2(1f), SpriteEffects.FlipHorizontally, 0f, true, true, true, true, 0, 0f, Animation.getAnimation(EntityType.BOSS1.ToString()), CollisionType.Impassable, this);
                boss1.Level = this;
                boss1.Layer = .2f;
                boss1.Facing = Facing.left;
            }
            else if (name == LevelNameEnum.Level2Part6 || name == LevelNameEnum.BossRushLevel2Part6)
            {
                this.boss2 = new Boss2Part1(new Vector2(56 * Global.TileSizeX, 7 * Global.TileSizeY), Vector2.Zero, Color.White, player.Texture, 0f, new Vector2(1f), SpriteEffects.None, 0.2f, true, true, true, true, 0, 0f, Animation.getAnimation(EntityType.BOSS2_SHOT.ToString()), CollisionType.Impassable, this);
                boss2.Level = this;
                boss2.Layer = .2f;
            }
            else if (name == LevelNameEnum.Level3Part7 || name == LevelNameEnum.BossRushLevel3Part7)
            {
                this.boss3 = new Boss3(new Vector2(8 * Global.TileSizeX, 49 * Global.TileSizeY), Vector2.Zero, Color.White, player.Texture, 0f, new Vector2(1f), SpriteEffects.FlipHorizontally, 0f, true, true, true, true, 0, 0f, Animation.getAnimation("16375"), CollisionType.Impassable, this);
                boss3.Level = this;
                boss3.Layer = .2f;
                boss3.Facing = Facing.left;
            }
            else if (name == LevelNameEnum.Level4Part7 || name == LevelNameEnum.BossRushLevel4Part7)
            {
                this.boss4 = new Boss4(new Vector2(29 * Global.TileSizeX, 42 * Global.TileSizeY), Vector2.Zero, Color.White, player.Texture, 0f, new Vector2(1f), SpriteEffects.FlipHorizontally, 0f, true, true, true, true, 0, 0f, Animation.getAnimation("2579"), CollisionType.Impassable, this, gameModeType);
                boss4.Level = this;
                boss4.Layer = .2f;
                boss4.Facing = Facing.left;
            }
            
            for (int playerCount = 0; playerCount < players.Count; playerCount++)
            {

                // Each player is activated at the position it now holds, set either by a startTile
                // property or kept from before the load.
                players[playerCount].Activate(players[playerCount].Position, EntityType.NORMAL, this, Facing.down);

            }
            color = Color.White;
            // All sounds stop on every load, and music starts only when the map named a song.
            ScreenManager.audioManager.StopAllSounds();
            if (!String.IsNullOrEmpty(songName))
            {
                ScreenManager.audioManager.LoadSound(songName, true, true);
                if (songName == "3 - Ruined City (Intro)")
                {
                    // The intro is started with its fourth flag false and the loop track
                    // preloaded; Update starts the loop once the intro has ended.
                    ScreenManager.audioManager.LoadSound("4 - Ruined City", true, false);
                    ScreenManager.audioManager.PlaySound(songName, .5f, 0f, 0, false, true, 0);
                }
                else if (songName == "7 - Boss Theme")
                {
                    // The boss theme is played with the default flags, and the defeated-boss track
                    // is preloaded so it is ready later.
                    ScreenManager.audioManager.LoadSound("9 - Boss Defeated (Loop)", true, false);
                    ScreenManager.audioManager.PlaySound(songName, .5f, 0f, 0, true, true, 0);
                }
                else if (name == LevelNameEnum.Level4Part6)
                {
                    // On Level4Part6, another track is preloaded and the song is started with the
                    // same false flag as the intro, unlike the default branch.
                    ScreenManager.audioManager.LoadSound("2 - Game Start", true, false);
                    ScreenManager.audioManager.PlaySound(songName, .5f, 0f, 0, false, true, 0);
                }
                else
                    ScreenManager.audioManager.PlaySound(songName, .5f, 0f, 0, true, true, 0);
            }
            // Events are sorted once, after all objects and lotus petals have been added.
            events.Sort();


            if (name == LevelNameEnum.Level1TowerTopSecret)
            {
                for (int playerCount = 0; playerCount < players.Count; playerCount++)
                {
                    // On Level1TowerTopSecret each player's heart is scaled to zero, and every
                    // other level restores it to full size.
                    players[playerCount].Heart.Scale = Vector2.Zero;
                }
            }
            else
            {
                for (int playerCount = 0; playerCount < players.Count; playerCount++)
                {
                    players[playerCount].Heart.Scale = new Vector2(1f);
                }
            }

            // Each non-null grid tile is flagged by type at most once: doors, glass, vines and
            // types 521 to 523 for on-screen updates; water and fire tiles for the wider water
            // band. Tiles matching neither are advanced by Update only on the first frame.
            int updateIfOnScreenTilesCount = 0;
            int updateWaterTilesCount = 0;
            for (int a = 0; a < width; a++)
            {
                for (int b = 0; b < height; b++)
                {
                    Entity testTile = tiles[a, b];
                    if (testTile != null)
                    {
                        string type = ((int)testTile.Type).ToString();

                        if (type == "521" || type == "522" || type == "523" || testTile.Type == EntityType.RED_DOOR_UL || testTile.Type == EntityType.RED_DOOR_UR || testTile.Type == EntityType.RED_DOOR_LL || testTile.Type == EntityType.RED_DOOR_LR || testTile.Type == EntityType.BLUE_DOOR_UL || testTile.Type == EntityType.BLUE_DOOR_UR || testTile.Type == EntityType.BLUE_DOOR_LL || testTile.Type == EntityType.BLUE_DOOR_LR || testTile.Type == EntityType.BLUE_DOOR_CLEAR_UL || testTile.Type == EntityType.BLUE_DOOR_CLEAR_UR || testTile.Type == EntityType.BLUE_DOOR_CLEAR_LL || testTile.Type == EntityType.BLUE_DOOR_CLEAR_LR || testTile.Type == EntityType.GLASS_TILE || testTile.Type == EntityType.GLASS_TILE_UL1 || testTile.Type == EntityType.GLASS_TILE_UR1 || testTile.Type == EntityType.GLASS_TILE_LL1 || testTile.Type == EntityType.GLASS_TILE_LR1 || testTile.Type == EntityType.VINE_BOTTOM || testTile.Type == EntityType.VINE_MIDDLE)
                        {
                            updateIfOnScreenTiles[a, b] = true;
                            updateIfOnScreenTilesCount++;
                        }
                        else if (Global.isWaterTile(testTile.Type) || (testTile.Type == EntityType.FIRE_VERT_NECK || testTile.Type == EntityType.FIRE_HEAD))
                        {
                            updateWaterTiles[a, b] = true;
                            updateWaterTilesCount++;
                        }
                    }
                }
            }

            System.Console.WriteLine("always render " + alwaysRenderTiles.Count);
            System.Console.WriteLine("updateifonscreen:" + updateIfOnScreenTilesCount);
            System.Console.WriteLine("updatewater:" + updateWaterTilesCount);
            for (int i = 0; i < 100; i++)
            {

                // Calls camera.Update 100 times on players[0] before the first frame, so the
                // camera has already run that many steps for the new map. players must hold at
                // least one entry here.
                camera.Update(players[0]);
            }
            // Forces a full garbage collection at load time, after the previous stage's grid and
            // lists have been replaced.
            System.GC.Collect();
        }

        /// <summary>
        /// Shows or hides every blue door tile across the whole grid and keeps hideDoor as its
        /// inverse. On Level2Part6 and its boss-rush copy the tiles stay visible and swap animation
        /// instead: hidden means the "1291" animation, and shown means the animation named by the
        /// tile's numeric type.
        /// </summary>
        public void SetBlueTilesVisible(bool visible)
        {
            hideDoor = !visible;
            for (int a = 0; a < width; a++)
            {
                for (int b = 0; b < height; b++)
                {
                    Entity tile = tiles[a, b];
                    if (tile != null)
                    {
                        if (tile.Type == EntityType.BLUE_DOOR_UL || tile.Type == EntityType.BLUE_DOOR_UR || tile.Type == EntityType.BLUE_DOOR_LL || tile.Type == EntityType.BLUE_DOOR_LR || tile.Type == EntityType.BLUE_DOOR_CLEAR_UL || tile.Type == EntityType.BLUE_DOOR_CLEAR_UR || tile.Type == EntityType.BLUE_DOOR_CLEAR_LL || tile.Type == EntityType.BLUE_DOOR_CLEAR_LR)
                        {
                            tile.Visible = visible;
                            if (name == LevelNameEnum.Level2Part6 || name == LevelNameEnum.BossRushLevel2Part6)
                            {
                                if (visible)
                                {
                                    tile.CurrentAnimation = Animation.getAnimation(((int)tile.Type).ToString());
                                    tile.CurrentAnimation.Start();
                                }
                                else
                                {
                                    tile.CurrentAnimation = Animation.getAnimation("1291");
                                    tile.CurrentAnimation.Start();
                                    tile.Visible = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a pooled event and appends it to events, so the loops handle it on their next
        /// pass. The caller gets the same instance to configure further.
        /// </summary>
        public Event spawnEvent(Vector2 position, EntityType type)
        {
            Event ev = poolManager.getAvailableEvent(position, type, this);
            events.Add(ev);

            return ev;
        }
        /// <summary>
        /// Same as the basic spawnEvent, but sets the sprite flip before the event is added.
        /// </summary>
        public Event spawnEvent(Vector2 position, EntityType type, SpriteEffects spriteEffects)
        {
            Event ev = poolManager.getAvailableEvent(position, type, this);
            ev.SpriteEffectsRef = spriteEffects;
            events.Add(ev);

            return ev;
        }

        /// <summary>
        /// Spawns an event with an upward velocity of -400 (negative y is up), a vertical cap of
        /// twice Global.maxVelocityY, acceleration Global.accelerationY, and ForceJump set.
        /// </summary>
        public Event spawnJumpingEvent(Vector2 position, EntityType type)
        {
            Event ev = poolManager.getAvailableEvent(position, type, this);
            ev.ForceJump = true;
            ev.Velocity = new Vector2(0, -400);
            ev.MaxVelocity = new Vector2(0, Global.maxVelocityY * 2);
            ev.Acceleration = new Vector2(0, Global.accelerationY);

            events.Add(ev);

            return ev;
        }
        /// <summary>
        /// Parses "LevelName,x,y". For example, "BossRoom1,3,12" gives BossRoom1 at tile (3, 12); x
        /// and y are tiles, because setStage converts them to pixels.
        /// </summary>
        WarpLocation processWarpToProperty(string value)
        {
            
            string[] values = value.Split(',');
            return new WarpLocation((LevelNameEnum)Enum.Parse(typeof(LevelNameEnum), values[0]), new Vector2(float.Parse(values[1]), float.Parse(values[2])));
        }

        /// <summary>
        /// Truncates toward zero. With 16-pixel tiles, (40, 70) becomes (2, 4), and -8 becomes 0
        /// rather than -1, so positions just left of or above the map land on column or row 0.
        /// </summary>
        public Vector2 convertPositionToTilePosition(Vector2 position)
        {
            return new Vector2((int)(position.X / Global.TileSizeX), (int)(position.Y / Global.TileSizeY));
        }
        /// <summary>
        /// Same truncation, applied to the rectangle's top-left corner.
        /// </summary>
        public static Vector2 convertPositionToTilePosition(Rectangle rectangle)
        {
            return new Vector2((int)((float)rectangle.X / Global.TileSizeX), (int)((float)rectangle.Y / Global.TileSizeY));
        }

        /// <summary>
        /// Inverse of the conversion above, giving a tile's top-left pixel.
        /// </summary>
        public Vector2 convertTilePositionToPosition(Vector2 tilePosition)
        {
            return new Vector2(tilePosition.X * Global.TileSizeX, tilePosition.Y * Global.TileSizeY);
        }

        //getTile() for the private field 'tiles'
        public Entity getTile(int x, int y)
        {

            // Columns outside the map return the shared impassable tile, so the left and right
            // edges act as walls. Rows outside the map, with an in-range column, return the shared
            // passable tile, so the stage is open above and below. The column test runs first, so
            // corners are solid. Both are single instances repositioned on each call, so a result
            // must not be kept across calls.
            if (x < 0 || x >= width)
            {
                solidBlockTile.Position = (new Vector2(x * Global.TileSizeX, y * Global.TileSizeY));
                solidBlockTile.calculateHitboxWorldLocal();
                return solidBlockTile;

            }
            else if (y < 0 || y >= height)
            {
                passableBlockTile.Position = (new Vector2(x * Global.TileSizeX, y * Global.TileSizeY));
                passableBlockTile.calculateHitboxWorldLocal();
                return passableBlockTile;
            }
            else
                return tiles[x, y];
        }


        /// <summary>
        /// Returns the first event in list order that has non-empty dialogue and whose world hitbox
        /// overlaps the given one, or null if none does.
        /// </summary>
        public Event getEventAtPosition(Rectangle hitbox)
        {
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i] != null && !String.IsNullOrEmpty(events[i].Dialogue) && events[i].HitboxWorld().Intersects(hitbox))
                    return events[i];
            }
            return null;
        }

        /// <summary>
        /// Matches an exact position only, so an event even a fraction of a pixel away is not
        /// found.
        /// </summary>
        public Event getEventAtPosition(Vector2 position)
        {
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i] != null && events[i].Position == position)
                    return events[i];
            }
            return null;
        }


        /// <summary>
        /// Walks events backwards so removing the current entry does not shift entries still to be
        /// visited. Replacements from spawnEvent are appended past the current index, so they are
        /// never examined. Each removed event is deactivated and unhooked from the player's grab,
        /// stand and carry references.
        /// </summary>
        internal void removeAllInstancesOfExcept(EntityType entityType, List<Event> exceptionList, EntityType spawnReplace)
        {
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events[i] != null && events[i].Type == entityType)
                {
                    bool exceptionFound = false;
                    for (int j = 0; j < exceptionList.Count; j++)
                    {
                        if (events[i] == exceptionList[j])
                            exceptionFound = true;
                    }
                    if (!exceptionFound)
                    {
                        events[i].Active = false;
                        if (player.grabbingEnemy == events[i])
                        {
                            player.grabbingEnemy = null;
                            player.resetBoundingRectangle();
                        }

                        if (player.standOnEnemy == events[i])
                        {
                            player.standOnEnemy = null;
                            player.resetBoundingRectangle();
                        }
                        
                        if (player.carryingEnemy == events[i])
                        {
                            player.carryingEnemy = null;
                            player.resetBoundingRectangle();
                        }
                        // EntityType.NORMAL means no replacement is spawned.
                        if (spawnReplace != EntityType.NORMAL)
                            spawnEvent(events[i].Position, spawnReplace);
                        events.Remove(events[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Same as removeAllInstancesOf, but spawns smoke at each event's position before
        /// deactivating it.
        /// </summary>
        internal void removeAllInstancesOfWithSmoke(EntityType entityType)
        {
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events[i] != null && events[i].Type == entityType)
                {
                    events[i].spawnSmoke(events[i].Position, new Rectangle(0, 0, 16, 16), 2,2,2,2,2);
                    events[i].Active = false;
                    if (player.grabbingEnemy == events[i])
                    {
                        player.grabbingEnemy = null;
                        player.resetBoundingRectangle();
                    }

                    if (player.standOnEnemy == events[i])
                    {
                        player.standOnEnemy = null;
                        player.resetBoundingRectangle();
                    }
                   
                    if (player.carryingEnemy == events[i])
                    {
                        player.carryingEnemy = null;
                        player.resetBoundingRectangle();
                    }
                    events.Remove(events[i]);
                }
            }
        }
        /// <summary>
        /// Removes every event of the type, walking backwards and clearing any player reference to
        /// each one, then resetting the player's bounding rectangle.
        /// </summary>
        internal void removeAllInstancesOf(EntityType entityType)
        {
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events[i] != null && events[i].Type == entityType)
                {
                    events[i].Active = false;
                    if (player.grabbingEnemy == events[i])
                    {
                        player.grabbingEnemy = null;
                        player.resetBoundingRectangle();
                    }

                    if (player.standOnEnemy == events[i])
                    {
                        player.standOnEnemy = null;
                        player.resetBoundingRectangle();
                    }
                    
                    if (player.carryingEnemy == events[i])
                    {
                        player.carryingEnemy = null;
                        player.resetBoundingRectangle();
                    }
                    events.Remove(events[i]);
                }
            }
        }

        /// <summary>
        /// Forward search for the first matching entry. Unlike the bulk removals, it clears the
        /// player's references without calling resetBoundingRectangle. It returns after one removal
        /// and does nothing if ev is not in events.
        /// </summary>
        internal void removeEvent(Event ev)
        {
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i] != null && events[i] == ev)
                {
                    ev.Active = false;
                    if (player.grabbingEnemy == ev)
                    {
                        player.grabbingEnemy = null;
                    }

                    if (player.standOnEnemy == ev)
                    {
                        player.standOnEnemy = null;
                    }
                   
                    if (player.carryingEnemy == ev)
                    {
                        player.carryingEnemy = null;
                    }

                    events.Remove(ev);
                    return;
                }
            }
        }
        /// <summary>
        /// Linear scan of the whole grid for the same instance; only the first cell holding it is
        /// cleared.
        /// </summary>
        internal void removeTile(Entity tile)
        {
            for (int a = 0; a < width; a++)
            {
                for (int b = 0; b < height; b++)
                {
                    if (tile == tiles[a, b])
                    {
                        tile = null;
                        tiles[a, b] = null;
                        return;
                    }
                }
            }
        }

        public int LevelNumber
        {
            get { return levelNumber; }
            set { levelNumber = value; }
        }



        /// <summary>
        /// Shifts every channel of each grid tile by amount, except types V1 to V12 and tiles whose
        /// green is already 0. The int Color constructor clamps each channel to 0 to 255 and sets
        /// alpha to 255. For example, (200, 200, 200) with -50 gives (150, 150, 150), and a tile
        /// stops changing once its green reaches 0.
        /// </summary>
        public void TurnBlack(int amount)
        {
            for (int a = 0; a < width; a++)
            {
                for (int b = 0; b < height; b++)
                {
                    Entity tile = tiles[a, b];
                    if (tile != null && tile.Type != EntityType.V1 && tile.Type != EntityType.V2 && tile.Type != EntityType.V3 && tile.Type != EntityType.V4 && tile.Type != EntityType.V5 && tile.Type != EntityType.V6 && tile.Type != EntityType.V7 && tile.Type != EntityType.V8 && tile.Type != EntityType.V9 && tile.Type != EntityType.V10 && tile.Type != EntityType.V11 && tile.Type != EntityType.V12)
                    {
                        if (tile.Color.G != Color.Black.G)
                            tile.Color = new Color(tile.Color.R + amount, tile.Color.G + amount, tile.Color.B + amount);
                    }
                }
            }
        }
        /// <summary>
        /// Paints every grid tile with the color unless it equals the last tint. Only the grid is
        /// affected, not the always-render lists or the events.
        /// </summary>
        public void TurnColor(Color color)
        {
            if (this.color != color)
            {
                this.color = color;
                for (int a = 0; a < width; a++)
                {
                    for (int b = 0; b < height; b++)
                    {
                        Entity tile = tiles[a, b];
                        if (tile != null)
                        {
                            tile.Color = color;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides every passable grid tile. Impassable tiles and the always-render lists
        /// are left unchanged.
        /// </summary>
        public void TurnHollowTiles(bool visible)
        {
            for (int a = 0; a < width; a++)
            {
                for (int b = 0; b < height; b++)
                {
                    Entity tile = tiles[a, b];
                    if (tile != null && tile.CollisionType == CollisionType.Passable)
                    {
                        tile.Visible = visible;
                    }

                }
            }
        }

        /// <summary>
        /// Flood-fills connected water tiles by recursion on the four neighbours. A tile is queued
        /// again only if it is not already queued or its freeze timer is past 65 percent. Queuing
        /// it before recursing keeps the neighbours, and the final call on itself, from re-entering
        /// it while its just-reset timer is low. Recursion depth grows with the size of the
        /// connected region.
        /// </summary>
        public void cascadeFreezing(Entity testTile)
        {
            if (testTile != null)
            {
                Vector2 tilePosition = convertPositionToTilePosition(testTile.Position);
                //if water or lava tile, then freeze it and check the up,down,left, and right tiles of it for freezing too.
                if (Global.isWaterTile(testTile.Type))
                {
                    if (!freezeQueue.Contains(tilePosition) || testTile.Timers[(int)TimerNameType.FREEZE_TIMER_NAME].PercentDone() > .65f)
                    {
                        freezeQueue.Add(tilePosition);
                        testTile.Timers[(int)TimerNameType.FREEZE_TIMER_NAME].Reset();
                        // The tile blocks movement as soon as it is queued, although Update shows
                        // its frozen look a little later.
                        testTile.CollisionType = CollisionType.Impassable;
                        // Setting the origin to (8, 8) makes the 0.875 scale applied later in
                        // Update shrink the tile around that point rather than its top-left
                        // corner.
                        testTile.Origin = new Vector2(8, 8);
                        cascadeFreezing(getTile((int)tilePosition.X + 1, (int)tilePosition.Y));
                        cascadeFreezing(getTile((int)tilePosition.X - 1, (int)tilePosition.Y));
                        cascadeFreezing(getTile((int)tilePosition.X, (int)tilePosition.Y + 1));
                        cascadeFreezing(getTile((int)tilePosition.X, (int)tilePosition.Y - 1));
                        cascadeFreezing(getTile((int)tilePosition.X, (int)tilePosition.Y));
                    }
                }
            }
        }


        /// <summary>
        /// Writes straight into the grid without the out-of-map handling of getTile, so x and y
        /// must be inside width and height.
        /// </summary>
        public void setTile(int x, int y, Entity entity)
        {
            tiles[x, y] = entity;

        }


        public void setTile(int x, int y, int z, Entity entity)
        {
            tiles[x, y] = entity;

        }


        /// <summary>
        /// Returns the first event of the type in list order, or null when there is none.
        /// </summary>
        internal Event getFirstInstanceOf(EntityType entityType)
        {
            Event ev = null;
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].Type == entityType)
                {
                    ev = events[i];
                    break;
                }
            }
            return ev;
        }

        /// <summary>
        /// Calls Reset on the shake timer, leaving its MaxMilliseconds and shakeValue as they are.
        /// </summary>
        internal void resetShakeTimer()
        {
            shakeTimer.Reset();
        }

        /// <summary>
        /// A new shake is ignored while one is running with a duration at least as long. For
        /// example, during a 40000 ms shake a 500 ms request is dropped, but a 60000 ms request
        /// replaces the duration and amplitude, and the timer is not reset. logCamera makes the
        /// camera record its current offset or discard a recorded one.
        /// </summary>
        public void shake(ushort duration, int shakeX, int shakeY, bool logCamera)
        {
            if (!shakeTimer.Done && shakeTimer.MaxMilliseconds != 0 && duration <= shakeTimer.MaxMilliseconds)
            {
                return;
            }
            shakeTimer.MaxMilliseconds = duration;
            shakeValue = new Vector2(shakeX, shakeY);

            this.logCamera = logCamera;
            if (logCamera)
                camera.LogOffset();
            else
                camera.DestroyLogOffset();
        }

        /// <summary>
        /// Stops any shake at once by zeroing duration and amplitude. Unlike a shake that runs out
        /// in Update, this does not call camera.ResetOffset.
        /// </summary>
        public void shake()
        {
            shakeTimer.MaxMilliseconds = 0;
            shakeValue = Vector2.Zero;
            
                
        }
        /// <summary>
        /// Starts the opening animation on red and blue door tiles in view, matched by their
        /// current animation name. It returns true if any door in view was closed or is already
        /// opening. Every non-null tile in the window then has HoldLastFrame set and looping
        /// cleared.
        /// </summary>
        internal bool switchDoorAnimations()
        {
            bool switched = false;
            Vector2 offsetTilePosition = convertPositionToTilePosition(camera.offSet);

            minX = (int)offsetTilePosition.X;
            maxX = (int)offsetTilePosition.X + (int)(Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 2;

            minY = (int)offsetTilePosition.Y - 1;
            maxY = (int)offsetTilePosition.Y + (int)(Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 2;

            if (minX < 0)
                minX = 0;
            if (maxX > width)
                maxX = width;
            if (minY < 0)
                minY = 0;
            if (maxY > height)
                maxY = height;

            for (int i = minX; i < maxX; i++)
            {
                for (int j = minY; j < maxY; j++)
                {

                    Entity tile = tiles[i, j];

                    if (tile != null)
                    {
                        if (tile.CurrentAnimation.Name == "385")
                        {
                            switched = true;
                            tile.SwitchAnimation("RedOpeningUL");

                        }
                        else if (tile.CurrentAnimation.Name == "386")
                        {
                            switched = true;
                            tile.SwitchAnimation("RedOpeningUR");

                        }
                        else if (tile.CurrentAnimation.Name == "401")
                        {
                            switched = true;
                            tile.SwitchAnimation("RedOpeningLL");

                        }
                        else if (tile.CurrentAnimation.Name == "402")
                        {
                            switched = true;
                            tile.SwitchAnimation("RedOpeningLR");
                        }
                        else if (tile.CurrentAnimation.Name == "665")
                        {
                            switched = true;
                            tile.SwitchAnimation("BlueOpeningUL");

                        }
                        else if (tile.CurrentAnimation.Name == "666")
                        {
                            switched = true;
                            tile.SwitchAnimation("BlueOpeningUR");

                        }
                        else if (tile.CurrentAnimation.Name == "777")
                        {
                            switched = true;
                            tile.SwitchAnimation("BlueOpeningLL");
                        }
                        else if (tile.CurrentAnimation.Name == "778")
                        {
                            switched = true;
                            tile.SwitchAnimation("BlueOpeningLR");
                        }

                        else if (tile.CurrentAnimation.Name == "5747")
                        {
                            switched = true;
                            tile.SwitchAnimation("BlueOpeningClearUL");

                        }
                        else if (tile.CurrentAnimation.Name == "5748")
                        {
                            switched = true;
                            tile.SwitchAnimation("BlueOpeningClearUR");
                        }
                        else if (tile.CurrentAnimation.Name == "5875")
                        {
                            switched = true;
                            tile.SwitchAnimation("BlueOpeningClearLL");
                        }
                        else if (tile.CurrentAnimation.Name == "5876")
                        {
                            switched = true;
                            tile.SwitchAnimation("BlueOpeningClearLR");
                        }
                        else if (tile.CurrentAnimation.Name.Contains("Opening"))
                        {
                            switched = true;
                        }
  
                        tile.CurrentAnimation.HoldLastFrame = true;
                        tile.CurrentAnimation.Looped = false;
                    }
                }
            }
            return switched;
        }

        /// <summary>
        /// Shows a disappearing coin at the coin's spot, removes the coin event and marks a pickup.
        /// Because pickedUpCoin is a flag, more pickups in one stage still show numCoins + 1; for
        /// example, "x5" with numCoins 4.
        /// </summary>
        internal void addCoin(Event coin)
        {

            spawnEvent(coin.Position, EntityType.COIN_DISAPPEARING_IMAGE);
            removeEvent(coin);
            pickedUpCoin = true;
            coinAmount = "x" + (numCoins + Convert.ToInt32(pickedUpCoin));

        }

        
        /// <summary>
        /// Works on a copy of freezeQueue, so tiles still waiting to show ice already catch
        /// whatever stands in them. Events other than ICE_DUDE and BROKEN_ROCKS that overlap a
        /// queued tile become Frozen and are lifted above it. Overlapping players are lifted so
        /// their hitbox bottom rests on the tile top, with velocity and horizontal acceleration
        /// cleared.
        /// </summary>
        public void checkForFreezingEnemyCollision()
        {
            Vector2[] freezingTiles = freezeQueue.ToArray();
            for (int i = 0; i < freezingTiles.Length; i++)
            {

                Vector2 position = convertTilePositionToPosition(freezingTiles[i]);
                Rectangle tileRec = new Rectangle((int)position.X, (int)position.Y, Global.TileSizeX, Global.TileSizeY);
                for (int j = 0; j < events.Count; j++)
                {

                    if (events[j] != null && events[j].Type != EntityType.ICE_DUDE && events[j].Type != EntityType.BROKEN_ROCKS && tileRec.Intersects(events[j].HitboxWorld()))
                    {

                        events[j].WaterRippling = false;
                        events[j].enemyState = EnemyState.Frozen;
                        // Puts the event's top one tile height above the tile's top, which rests a
                        // one-tile-tall event on the ice.
                        events[j].Position = new Vector2(events[j].Position.X, tileRec.Y - Global.TileSizeY);
                        events[j].DesiredPosition = events[j].Position;
                    }
                }

                for (int j = 0; j < Players.Count; j++)
                {

                    if (players[j] != null && tileRec.Intersects(players[j].HitboxWorld()))
                    {
                        players[j].Position = new Vector2(players[j].Position.X, tileRec.Y - players[j].HitboxWorld().Height);
                        players[j].DesiredPosition = players[j].Position;
                        players[j].Velocity = Vector2.Zero;
                        players[j].Acceleration = new Vector2(0f, players[j].Acceleration.Y);

                    }
                }

            }
        }

        /// <summary>
        /// Advances one step of the stage-exit effect per call. Each call darkens the backgrounds
        /// by 5, 5 and 3 per channel, and the events by 15, 11 and 12, with alpha reduced by 15.
        /// The int Color constructor clamps at 0, so repeated calls settle at black or fully
        /// transparent. Tiles change only when transitionTimer completes.
        /// </summary>
        internal void TransitionOffStage(GameTime gameTime, LevelTransitionType type)
        {
            {
                if (backgroundImage != null)
                    backgroundImage.Color = new Color(backgroundImage.Color.R - 5,
                                                                         backgroundImage.Color.G - 5,
                                                                         backgroundImage.Color.B - 3);

                backgroundColor = new Color(backgroundColor.R - 5,
                                            backgroundColor.G - 5,
                                            backgroundColor.B - 3);

                if (backgroundImageTiled != null)
                    backgroundImageTiled.Color = new Color(backgroundImageTiled.Color.R - 5,
                                                                            backgroundImageTiled.Color.G - 5,
                                                                            backgroundImageTiled.Color.B - 3,
                                                                            backgroundImageTiled.Color.A - 3);
                if (midgroundImage != null)
                    midgroundImage.Color = new Color(midgroundImage.Color.R - 5,
                                                      midgroundImage.Color.G - 5,
                                                      midgroundImage.Color.B - 3,
                                                      midgroundImage.Color.A - 3);

                if (backgroundMode7 != null)
                    backgroundMode7.Color = new Color(backgroundMode7.Color.R - 5,
                                                  backgroundMode7.Color.G - 5,
                                                  backgroundMode7.Color.B - 3,
                                                  backgroundMode7.Color.A - 3);
                if (reflectImage != null)
                    reflectImage.Color = new Color(reflectImage.Color.R - 5,
                                                   reflectImage.Color.G - 5,
                                                   reflectImage.Color.B - 3,
                                                   reflectImage.Color.A - 3);
                
                for (int i = 0; i < events.Count; i++)
                {
                    if (events[i] != null)
                        events[i].Color = new Color(events[i].Color.R - 15,
                                                              events[i].Color.G - 11,
                                                              events[i].Color.B - 12,
                                                              events[i].Color.A - 15);
                }
            }
            transitionTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
            if (transitionTimer.Done)
            {
                
                transitionTimer.Reset();
                

                transitionIterations++;

                int tilesColored = 0;
                Vector2 offsetTilePosition = convertPositionToTilePosition(camera.offSet);

                minX = (int)offsetTilePosition.X;
                maxX = (int)offsetTilePosition.X + (int)(Global.ScreenWidth / Global.TileSizeX / camera.Scale.X) + 2;

                minY = (int)offsetTilePosition.Y - 1;
                maxY = (int)offsetTilePosition.Y + (int)(Global.ScreenHeight / Global.TileSizeY / camera.Scale.Y) + 2;

                if (minX < 0)
                    minX = 0;

                if (maxX > width)
                    maxX = width;

                if (minY < 0)
                    minY = 0;

                if (maxY > height)
                    maxY = height;
                // Rows are the outer loop here, so tiles are visited row by row from the top. Door
                // tiles are skipped and stay unchanged.
                for (int i = minY; i < maxY; i++)
                {
                    for (int j = minX; j < maxX; j++)
                    {
                        if (tiles[j, i] != null && !(Global.isDoorTile(tiles[j, i].Type)))
                        {
                            if (type == LevelTransitionType.FadeToBlack)
                            {
                                transitionTimer.MaxMilliseconds = 5 * 16;
                                Rectangle newRec = tiles[j, i].SourceRectangle;
                                int sourceX = newRec.X;
                                int sourceY = newRec.Y;
                                int sourceWidth = newRec.Width;
                                int sourceHeight = newRec.Height;

                                // FadeToBlack trims one pixel per tick from a side chosen by
                                // column and row parity: even and even cuts the left, even column
                                // with odd row the right, odd column with even row the top, odd
                                // and odd the bottom. A tile 16 pixels wide is gone after 16
                                // ticks, and the checks keep width and height from dropping below
                                // 0.
                                if (j % 2 == 0 && i % 2 == 0)
                                {
                                    if (sourceWidth - 1 >= 0)
                                    {
                                        sourceX += 1;
                                        sourceWidth -= 1;
                                    }
                                }
                                else if (j % 2 == 0 && i % 2 == 1)
                                {

                                    if (sourceWidth - 1 >= 0)
                                    {
                                        sourceWidth -= 1;
                                    }
                                }
                                else if (j % 2 == 1 && i % 2 == 0)
                                {
                                    if (sourceHeight - 1 >= 0)
                                    {
                                        sourceY += 1;
                                        sourceHeight -= 1;
                                    }
                                }
                                else
                                {
                                    if (sourceHeight - 1 >= 0)
                                    {
                                        sourceHeight -= 1;
                                    }
                                }

                                tiles[j, i].SourceRectangle = new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight);
                            }
                            else if (type == LevelTransitionType.FadeToBlackTileScaleSmall)
                            {
                                transitionTimer.MaxMilliseconds = 5 * 16;
                                // Shrinks every non-door tile in view by one scaled pixel per 80
                                // ms tick while its scale is above 0.
                                if (tiles[j, i].Scale.X > 0)
                                {
                                    tiles[j, i].Scale = new Vector2(tiles[j, i].Scale.X - Global.ONE_PIXEL_SCALED, tiles[j, i].Scale.Y - Global.ONE_PIXEL_SCALED);
                                }
                            }
                            else if (type == LevelTransitionType.GoBlackOneTileAtATime)
                            {
                                transitionTimer.MaxMilliseconds = 16;
                                // transitionIterations grows by one per tick and tilesColored
                                // restarts at 0, so tick n blackens the first n non-door tiles in
                                // the window. For example, after the third tick the first three
                                // tiles are black.
                                if (tilesColored < transitionIterations)
                                {

                                    tiles[j, i].Color = Color.Black;
                                    tilesColored++;
                                }
                            }
                        }

                    }
                }
            }
        }
    }
}
