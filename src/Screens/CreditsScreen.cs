using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;

namespace CurseOfTheCrescentIsleDX.Screens
{
    /// <summary>
    /// Plays the "Credits" cutscene of Config.xml page by page: each page's background animation,
    /// song and text. Enter turns the page; Escape, or Enter on the last page, goes back to the
    /// menu beneath.
    /// </summary>
    public class CreditsScreen : GameScreen
    {
        #region Fields

        private const string cutsceneName = "Credits";

        // Space kept free around the text, in layout pixels.
        private const int textMargin = 8;

        // The cutscene list holds three strings a page: background, song, text.
        private List<string> pages;
        private int pageIndex;

        private AnimatedSprite background;
        private List<string> textLines = new List<string>();

        #endregion

        #region Initialization

        public CreditsScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            if (!Global.cutsceneDictionary.TryGetValue(cutsceneName, out pages))
            {
                // No cutscene in the config: nothing to show but the way back.
                pages = new List<string>();
            }
            pageIndex = 0;
            ShowPage();
        }

        #endregion

        #region Pages

        private int PageCount
        {
            get { return pages.Count / 3; }
        }

        /// <summary>
        /// Sets up the background, song and text of the current page.
        /// </summary>
        private void ShowPage()
        {
            if (pageIndex >= PageCount)
            {
                background = null;
                textLines.Clear();
                return;
            }

            string backgroundName = pages[pageIndex * 3];
            string songName = pages[pageIndex * 3 + 1];
            string text = pages[pageIndex * 3 + 2];

            if (string.IsNullOrEmpty(backgroundName))
            {
                background = null;
            }
            else
            {
                background = new AnimatedSprite(Vector2.Zero, ScreenManager.SpriteSheet, Animation.getAnimation(backgroundName));
            }

            // A page with the same song as the one before lets it play on.
            if (string.IsNullOrEmpty(songName))
            {
                ScreenManager.audioManager.StopAllSounds();
            }
            else if (!ScreenManager.audioManager.IsSoundActive(songName, true))
            {
                ScreenManager.audioManager.StopAllSounds();
                ScreenManager.audioManager.PlaySound(songName, .5f, 0f, 0f, true, true, 0);
            }

            textLines = WrapText(ScreenManager.Font, text, LayoutSize.X - textMargin * 2);
        }

        /// <summary>
        /// Splits the text into lines no wider than maxWidth. The text's own line breaks are kept
        /// (indentation is trimmed), and a line too long for the view is broken between words.
        /// </summary>
        private static List<string> WrapText(SpriteFont font, string text, float maxWidth)
        {
            List<string> lines = new List<string>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return lines;
            }

            foreach (string sourceLine in text.Replace("\r", "").Trim().Split('\n'))
            {
                string[] words = sourceLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    lines.Add("");
                    continue;
                }

                StringBuilder line = new StringBuilder();
                foreach (string word in words)
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && font.MeasureString(candidate).X > maxWidth)
                    {
                        lines.Add(line.ToString());
                        line.Clear();
                        line.Append(word);
                    }
                    else
                    {
                        line.Clear();
                        line.Append(candidate);
                    }
                }
                lines.Add(line.ToString());
            }
            return lines;
        }

        /// <summary>
        /// The view in unscaled layout pixels (320x180 at 1280x720 and scale 4).
        /// </summary>
        private Vector2 LayoutSize
        {
            get
            {
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                return new Vector2(viewport.Width / Global.CameraScale.X, viewport.Height / Global.CameraScale.Y);
            }
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Enter turns the page (on the last one it leaves); Escape leaves.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (pageIndex + 1 < PageCount)
                {
                    pageIndex++;
                    ShowPage();
                }
                else
                {
                    Leave();
                }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Leave();
            }
        }

        /// <summary>
        /// Stops the credits music and fades back to the menu beneath.
        /// </summary>
        private void Leave()
        {
            ScreenManager.audioManager.StopAllSounds();
            ExitScreen();
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (background != null)
            {
                background.Update(gameTime);
            }
        }

        /// <summary>
        /// The background, then the text centred at the bottom of the view, with a dark shadow so
        /// it reads over any picture.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Vector2 layoutSize = LayoutSize;

            Matrix globalTransformation = Matrix.Identity *
                                          Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
                DepthStencilState.Default, RasterizerState.CullNone, null, globalTransformation);

            if (background != null)
            {
                background.Color = Color.White * TransitionAlpha;
                background.Draw(spriteBatch);
            }

            // The lines end at the bottom margin, or start at the top one if there are too many.
            float lineHeight = font.LineSpacing;
            float y = Math.Max(textMargin, layoutSize.Y - textMargin - lineHeight * textLines.Count);

            Color textColor = Color.White * TransitionAlpha;
            Color shadowColor = Color.Black * TransitionAlpha;
            foreach (string line in textLines)
            {
                Vector2 size = font.MeasureString(line);
                Vector2 position = new Vector2((float)Math.Floor((layoutSize.X - size.X) / 2f), (float)Math.Floor(y));
                spriteBatch.DrawString(font, line, position + Vector2.One, shadowColor);
                spriteBatch.DrawString(font, line, position, textColor);
                y += lineHeight;
            }

            spriteBatch.End();
        }

        #endregion
    }
}
