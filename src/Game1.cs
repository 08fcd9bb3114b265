using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CurseOfTheCrescentIsleDX.Collision;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Screens;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

namespace CurseOfTheCrescentIsleDX
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Game
    {
        public static GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private ScreenManager screenManager;
        /// <summary>
        /// This is static so that code without a Game reference can reach the content manager. It
        /// is set first thing in the constructor.
        /// </summary>
        public static ContentManager ContentStatic = null;

        public Game1()
        {
            ContentStatic = Content;
            // This must be set before LoadConfigData, which builds the config folder path from
            // RootDirectory.
            Content.RootDirectory = "Content";

            Console.WriteLine("LoadConfigData starting...\n");
            //loads config file
            LoadConfigData(Content);
            Console.WriteLine("LoadConfigData completed...\n");
           
            //allows hardware acceleration with the game
        	graphics = new GraphicsDeviceManager(this);
            //sets resolution
            graphics.PreferredBackBufferWidth = Global.ScreenWidth;
            graphics.PreferredBackBufferHeight = Global.ScreenHeight;
            graphics.PreferMultiSampling = false;

            // The screen manager is a game component, so base.Update and base.Draw drive it. The
            // splash screen is queued before Initialize runs.
            screenManager = new ScreenManager(this);
            Components.Add(screenManager);

            // "GarlarenTitle" must match an Animation id in the Animations section of Config.xml.
            screenManager.AddScreen(new SplashScreen("GarlarenTitle", 0), null);
        } 

		
        /// <summary>
        /// Called when the game is exiting.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            base.OnExiting(sender, args);
        }

        private void LoadConfigData(ContentManager content)
        {
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, content.RootDirectory, "Config"));
            //no config folder
            if (!dir.Exists) return;

            // The pattern can match several files, such as Config.xml.bak, but only the file named
            // exactly Config.xml is parsed.
            FileInfo[] files = dir.GetFiles("Config.xml*");
            foreach (FileInfo file in files)
            {
                if (file.Name == "Config.xml")
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.IgnoreWhitespace = true;
                    string in_path = Path.Combine(dir.FullName, "Config.xml");

                    string configText = File.ReadAllText(in_path);
                    XmlReader xmlInput = XmlReader.Create(new StringReader(configText), settings);

                    XmlDocument xmlDoc = new XmlDocument();
                    // A null XmlResolver stops Load from fetching external DTDs or entities.
                    xmlDoc.XmlResolver = null;
                    // A malformed file throws here. A missing node below makes SelectSingleNode
                    // return null, and reading its Value then throws. Either way the exception
                    // leaves the constructor and the game does not start.
                    xmlDoc.Load(Path.Combine(dir.FullName, file.Name));

                    //fills with passable tile codes for effect tiles
                    String passableTilesString = xmlDoc.SelectSingleNode("Data/GlobalSettings/PassableTiles/text()").Value;
                    // The text is a comma list of integers, so "3,7,12" gives [3, 7, 12].
                    // int.Parse accepts spaces around a number, but an empty entry or a trailing
                    // comma throws FormatException.
                    String[] passableTilesSplit = passableTilesString.Split(',');
                    int[] passableTilesArray = new int[passableTilesSplit.Length];
                    for (int i = 0; i < passableTilesSplit.Length; i++)
                    {
                        passableTilesArray[i] = int.Parse(passableTilesSplit[i]);
                    }
                    Global.PassableTiles = new List<int>(passableTilesArray);

                    //fills with tiles that are platform type collisions
                    String platformTileString = xmlDoc.SelectSingleNode("Data/GlobalSettings/PlatformTiles/text()").Value;
                    // Same format as PassableTiles: comma-separated integers with no empty
                    // entries.
                    String[] platformTileSplit = platformTileString.Split(',');
                    int[] platformTilesArray = new int[platformTileSplit.Length];
                    for (int i = 0; i < platformTileSplit.Length; i++)
                    {
                        platformTilesArray[i] = int.Parse(platformTileSplit[i]);
                    }
                    Global.PlatformTiles = new List<int>(platformTilesArray);

                    //fills camera scale
                    String cameraScaleString = xmlDoc.SelectSingleNode("Data/GlobalSettings/CameraScale/text()").Value;
                    // At least three integer parts are needed: "2,2,1" gives Vector3(2, 2, 1).
                    // Fewer parts throw, extra parts are ignored, and decimals such as "1.5" fail
                    // int.Parse.
                    String[] cameraScaleSplit = cameraScaleString.Split(',');
                    Global.CameraScale = new Vector3(int.Parse(cameraScaleSplit[0]), int.Parse(cameraScaleSplit[1]), int.Parse(cameraScaleSplit[2]));
                    XmlElement root = xmlDoc.DocumentElement;
                    // Each Cutscene id maps to a flat list holding three strings per child:
                    // background, songName, then inner text. Two children give [bg1, song1, text1,
                    // bg2, song2, text2]. Every child must be an element with both attributes.
                    XmlNodeList nodeCutscene = root.SelectNodes("/Data/GlobalSettings/Cutscenes/Cutscene");
                    foreach (XmlNode node in nodeCutscene)
                    {
                        if ((node is XmlComment))
                        {
                            continue;
                        }
                        String id = node.Attributes["id"].Value;//id
                        XmlNodeList cutsceneChildren = node.ChildNodes;
                        List<String> cutsceneChildrenValues = new List<string>();
                        foreach (XmlNode node2 in cutsceneChildren)
                        {
                            cutsceneChildrenValues.Add(node2.Attributes["background"].Value);//background
                            cutsceneChildrenValues.Add(node2.Attributes["songName"].Value);//songName
                            cutsceneChildrenValues.Add((node2.InnerText));
                        }
                        // A repeated cutscene id makes Dictionary.Add throw ArgumentException.
                        Global.cutsceneDictionary.Add(id, cutsceneChildrenValues);
                    }

                    //fills global values
                    Global.TileSizeX = int.Parse(xmlDoc.SelectSingleNode("Data/GlobalSettings/TileSizeX/text()").Value);
                    Global.TileSizeY = int.Parse(xmlDoc.SelectSingleNode("Data/GlobalSettings/TileSizeY/text()").Value);
                    Global.ScreenWidth = int.Parse(xmlDoc.SelectSingleNode("Data/GlobalSettings/ScreenWidth/text()").Value);
                    Global.ScreenHeight = int.Parse(xmlDoc.SelectSingleNode("Data/GlobalSettings/ScreenHeight/text()").Value);
                    Global.EntityPoolSize = int.Parse(xmlDoc.SelectSingleNode("Data/GlobalSettings/EntityPoolSize/text()").Value);
                    Global.EventPoolSize = int.Parse(xmlDoc.SelectSingleNode("Data/GlobalSettings/EventPoolSize/text()").Value);

                    // Each Frame id must be a FrameType member name, and Enum.Parse is
                    // case-sensitive here. A repeated id throws on Add.
                    XmlNodeList nodeFrames = root.SelectNodes("/Data/NonTileFrames/Frame");
                    foreach (XmlNode node in nodeFrames)
                    {
                        if ((node is XmlComment))
                        {
                            continue;
                        }
                        FrameType id = (FrameType)Enum.Parse(typeof(FrameType), node.Attributes["id"].Value);
                        // The value is parsed as int and then cast to ushort without a check, so
                        // values over 65535 wrap: 70000 becomes 4464.
                        ushort frameLength = (ushort)int.Parse(node.Attributes["milliseconds"].Value);
                        String frameInfo = (node.InnerText);
                        String[] frameInfoSplit = frameInfo.Split(',');
                        // The inner text is "x,y,width,height", so "0,32,16,16" gives a 16x16
                        // rectangle at (0, 32).
                        Rectangle frameRect = new Rectangle(int.Parse(frameInfoSplit[0]), int.Parse(frameInfoSplit[1]), int.Parse(frameInfoSplit[2]), int.Parse(frameInfoSplit[3]));
                        Global.frameDictionary.Add(id, new Frame(frameRect, frameLength));
                    }

                    // The "//" axis finds Animation elements at any depth under Animations, so
                    // they may be grouped inside sub-elements.
                    XmlNodeList nodeAnimations = root.SelectNodes("/Data/Animations//Animation");
                    foreach (XmlNode node in nodeAnimations)
                    {
                        if ((node is XmlComment))
                        {
                            continue;
                        }
                        String animationName = node.Attributes["id"].Value;
                        String animationFrames = (node.InnerText);
                        // Frame names are not trimmed, so "a, b" keeps the leading space in " b".
                        // A repeated animation id throws on Add.
                        String[] animationFramesSplit = animationFrames.Split(',');
                        Global.animationDictionary.Add(animationName, new List<string>(animationFramesSplit));
                    }
                }
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }


        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            
            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }
    }
}
