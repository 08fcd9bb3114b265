/*
 * A menu screen that plays any sound the audio manager has loaded, over a small animated scene.
 * The constructor copies the non-empty keys of the audio manager's Sounds dictionary into a shared
 * name array. It wires the SOUND entry so that Plus and Minus step a wrapping index, and Selected
 * stops all sounds and then plays the named one. A static counter flips between 0 and 1 on each
 * construction, and LoadContent reads it to choose one of two singer and recipient sprite pairs.
 * The cancelling flag keeps Draw idle until LoadContent has built the sprites, and again after the
 * screen is cancelled.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.Screens
{
    internal class MusicPlayerScreen : MenuScreen
    {
        /// <summary>
        /// Shared by every instance and rebuilt by each constructor, in the dictionary's
        /// enumeration order.
        /// </summary>
        static String[] songNames;
        /// <summary>
        /// Starts at -1 so that the first construction's increment gives 0; each later construction
        /// alternates it, 0, 1, 0 and so on.
        /// </summary>
        static int selection = -1;

        /// <summary>
        /// Index into songNames, kept within 0 to Length - 1 by the Plus and Minus handlers.
        /// </summary>
        public int selectedMusicIndex;

        MenuEntry musicSelectMenuEntry;

        /// <summary>
        /// Set true by the constructor and by OnCancel, and false only at the end of LoadContent.
        /// </summary>
        private bool cancelling = false;

        private AnimatedSprite background;
        private AnimatedSprite singer;
        private AnimatedSprite recipient;

        public override void LoadContent()
        {
            base.LoadContent();

            // Drawn first in Draw, so the two characters appear on top of it.
            background = new AnimatedSprite(new Vector2(0,0), Color.White, ScreenManager.SpriteSheet, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.2f, Animation.getAnimation("Background9"));
            
            // Reads the value the constructor last set: 0 selects the first pair and 1 selects the
            // buffalo pair.
            if (selection == 0)
            {
                singer = new AnimatedSprite(new Vector2(150, 121), Color.White, ScreenManager.SpriteSheet, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.1f, Animation.getAnimation("903"));
                // Only the singer's animation is started here; the recipient's Start is never
                // called.
                singer.CurrentAnimation.Start();
                recipient = new AnimatedSprite(new Vector2(75, 45), Color.White, ScreenManager.SpriteSheet, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.FlipHorizontally, 0.1f, Animation.getAnimation("800"));
            }
            else
            {
                singer = new AnimatedSprite(new Vector2(180, 80), Color.White, ScreenManager.SpriteSheet, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.1f, Animation.getAnimation("BuffaloHeadSinging"));
                singer.CurrentAnimation.Start();
                recipient = new AnimatedSprite(new Vector2(75, 42), Color.White, ScreenManager.SpriteSheet, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.FlipHorizontally, 0.1f, Animation.getAnimation("798"));
            }

            // Cleared last, so Draw runs only once all three sprites exist.
            this.cancelling = false;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MusicPlayerScreen()
            : base("")
        {
            // Keeps Draw from touching the sprites before LoadContent has created them.
            cancelling = true;
            // Create our menu entries.
            musicSelectMenuEntry = new MenuEntry("SOUND", new Vector2(100, 20));
            MenuEntry backMenuEntry = new MenuEntry("BACK", new Vector2(100, 35));

            // Hook up menu event handlers.
            musicSelectMenuEntry.Selected += musicSelectMenuEntry_Selected;
            musicSelectMenuEntry.Plus += musicSelectMenuEntry_Plus;
            musicSelectMenuEntry.Minus += musicSelectMenuEntry_Minus;
            // BACK goes through the overridden OnCancel, which also stops playback.
            backMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(musicSelectMenuEntry);
            MenuEntries.Add(backMenuEntry);

            songNames = new string[ScreenManager.audioManager.Sounds.Count];
            int i = 0;

            foreach (KeyValuePair<string, Microsoft.Xna.Framework.Audio.SoundEffect> kvp in ScreenManager.audioManager.Sounds)
            {
                // Non-empty keys are packed from index 0 upward; i advances only when a key is
                // stored.
                if (!String.IsNullOrEmpty(kvp.Key))
                {
                    songNames[i++] = kvp.Key;
                }
            }

            selectedMusicIndex = 0;
            // The label starts on the first name, for example "SOUND: " followed by songNames[0].
            musicSelectMenuEntry.Text = "SOUND: " + songNames[selectedMusicIndex];

            selection++;
            // Together with the increment, this alternates the pair that LoadContent will pick.
            selection %= 2;
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
            cancelling = true;
            // Stops any sound that is still playing, so it does not continue on the screen
            // underneath.
            ScreenManager.audioManager.StopAllSounds();
        }

        #region Handle Input


        private void musicSelectMenuEntry_Minus(object sender, PlayerIndexEventArgs e)
        {
            // Wraps from the first name to the last; with 5 names, 0 becomes -1 and then 4.
            selectedMusicIndex--;

            if (selectedMusicIndex < 0)
            {
                selectedMusicIndex = songNames.Length - 1;
            }

            musicSelectMenuEntry.Text = "SOUND: " + songNames[selectedMusicIndex];
        }


        void musicSelectMenuEntry_Plus(object sender, PlayerIndexEventArgs e)
        {
            selectedMusicIndex++;

            // Wraps past the last name back to the first; with 5 names, 4 becomes 5 and then 0.
            selectedMusicIndex %= songNames.Length;

            musicSelectMenuEntry.Text = "SOUND: " + songNames[selectedMusicIndex];
        }


        void musicSelectMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            // Everything is stopped first, so only the chosen sound is heard.
            ScreenManager.audioManager.StopAllSounds();
            ScreenManager.audioManager.PlaySound(songNames[selectedMusicIndex]);
        }


        /// <summary>
        /// Handles user input.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            background.Update(gameTime);
            singer.Update(gameTime);
            recipient.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!cancelling)
            {
                base.Draw(gameTime);


                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

                // The identity, zero translations and zero rotation leave a pure scale; for
                // example, a CameraScale of 4 maps the 320x180 layout to 1280x720.
                Matrix globalTransformation = Matrix.Identity *
                                              Matrix.CreateTranslation(0, 0, 0) * Matrix.CreateRotationZ(0) * Matrix.CreateTranslation(0, 0, 0) * 
                                              Matrix.CreateScale(new Vector3(Common.Global.CameraScale.X, Common.Global.CameraScale.Y, 1));

                // Point sampling keeps the scaled pixel art sharp, and Deferred mode draws in call
                // order: background, then singer, then recipient.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp,
                    DepthStencilState.Default, RasterizerState.CullNone, null,globalTransformation);

                background.Draw(spriteBatch);
                singer.Draw(spriteBatch);
                recipient.Draw(spriteBatch);

                spriteBatch.End();
            }
        }

        #endregion
    }
}
