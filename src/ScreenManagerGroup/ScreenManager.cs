using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Audio;
using CurseOfTheCrescentIsleDX.LevelProcessing;

namespace CurseOfTheCrescentIsleDX.ScreenManagerGroup
{
    /// <summary>
    /// Game component holding the stack of screens. Each frame it updates them from the top down,
    /// gives the input to the top active one, and draws the visible ones from the bottom up. It
    /// also owns what the screens share: the sprite batch, font, sprite sheet, sounds and maps.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        #region Fields

        /// <summary>
        /// Static because menus and the player reach it through the type name, some of them in
        /// constructors. Created in LoadContent.
        /// </summary>
        public static AudioManager audioManager;

        /// <summary>
        /// The map of every stage, in LevelNameEnum order. Filled in LoadContent.
        /// </summary>
        public static Dictionary<LevelNameEnum, XmlDocument> mapDictionary = new Dictionary<LevelNameEnum, XmlDocument>();

        /// <summary>
        /// The map LoadLevel picked last.
        /// </summary>
        public XmlDocument stage;

        private List<GameScreen> screens = new List<GameScreen>();
        // The screens still to update this frame; a copy, so screens may add or remove others.
        private List<GameScreen> screensToUpdate = new List<GameScreen>();

        private InputState input = new InputState();

        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Texture2D spriteSheet;
        // 1x1 white, stretched and tinted for FadeBackBufferToBlack.
        private Texture2D blankTexture;

        // Set once LoadContent has run; screens added after that load their content at once.
        private bool isInitialized;

        #endregion

        #region Properties

        /// <summary>
        /// Shared by every screen; each screen begins and ends it itself.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public SpriteFont Font
        {
            get { return font; }
        }

        public Texture2D SpriteSheet
        {
            get { return spriteSheet; }
        }

        #endregion

        #region Initialization

        public ScreenManager(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Loads the shared content, the sounds and the maps, then the content of the screens
        /// that were added before now.
        /// </summary>
        protected override void LoadContent()
        {
            LoadSharedContent();

            // The menus read these in their constructors, so they are ready before any screen
            // loads.
            audioManager = new AudioManager();
            LoadMaps();

            isInitialized = true;

            foreach (GameScreen screen in screens.ToArray())
            {
                screen.LoadContent();
            }
        }

        private void LoadSharedContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("Font");
            spriteSheet = Game.Content.Load<Texture2D>("SpriteSheet");

            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new Color[] { Color.White });
        }

        /// <summary>
        /// Reads the map of every stage, Content/Maps/(stage name).tmx, in LevelNameEnum order.
        /// </summary>
        private static void LoadMaps()
        {
            mapDictionary.Clear();
            foreach (LevelNameEnum levelName in Enum.GetValues(typeof(LevelNameEnum)))
            {
                if (levelName != LevelNameEnum.Failure)
                {
                    mapDictionary.Add(levelName, ReadMap(Path.Combine(AppContext.BaseDirectory, "Content", "Maps", levelName + ".tmx")));
                }
            }
        }

        private static XmlDocument ReadMap(string path)
        {
            XmlDocument document = new XmlDocument();
            // No resolver, so loading never fetches an external DTD or entity.
            document.XmlResolver = null;
            document.Load(path);
            return document;
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens.ToArray())
            {
                screen.UnloadContent();
            }

            if (audioManager != null)
            {
                audioManager.StopAllSounds();
            }
            if (blankTexture != null)
            {
                blankTexture.Dispose();
                blankTexture = null;
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates every screen from the top down. The first screen that is fading on or active
        /// gets the input; the first one that is not a popup covers everything beneath it.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            input.Update();

            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }

                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Draws every screen that is not hidden, bottom first.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // By index, so a screen added while drawing does not break the loop.
            for (int i = 0; i < screens.Count; i++)
            {
                GameScreen screen = screens[i];
                if (screen.ScreenState == ScreenState.Hidden)
                {
                    continue;
                }
                screen.Draw(gameTime);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Puts a screen on top. controllingPlayer limits its input to one player; null lets any
        /// player drive it.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // Before LoadContent the manager loads it together with the others.
            if (isInitialized)
            {
                screen.LoadContent();
            }

            screens.Add(screen);
        }

        /// <summary>
        /// Takes a screen off at once, without a transition (ExitScreen fades it first).
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
            {
                screen.UnloadContent();
            }

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// A copy of the stack, bottom first; changing it does not change the manager.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Draws black over the whole viewport; alpha 0 leaves it as it is, 1 is all black.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();
            spriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * alpha);
            spriteBatch.End();
        }

        /// <summary>
        /// Sets stage to the map of that name (a LevelNameEnum member).
        /// </summary>
        public void LoadLevel(string name)
        {
            stage = mapDictionary[(LevelNameEnum)Enum.Parse(typeof(LevelNameEnum), name)];
        }

        #endregion
    }
}
