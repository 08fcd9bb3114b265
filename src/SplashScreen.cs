#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.GraphicsProcessing;
using CurseOfTheCrescentIsleDX.Screens;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
#endregion

namespace CurseOfTheCrescentIsleDX
{
    /// <summary>
    /// Splash screen that plays an animation for a set time, then opens the title screens.
    /// </summary>
    public class SplashScreen : GameScreen
    {
        #region Fields
        private AnimatedSprite animation;
	private TimerCustom waitTimer;
	private string animationName;

	/// <summary>
	/// timerLength is in milliseconds and is a ushort, so the longest possible wait is 65535 ms,
	/// about 65.5 seconds.
	/// </summary>
	public SplashScreen(string animationName, ushort timerLength)
	{
		//timer with length entered in milliseconds
		waitTimer = new TimerCustom(timerLength);
		this.animationName = animationName;
		//fades in and out
		TransitionOnTime = TimeSpan.FromSeconds(.5);
		TransitionOffTime = TimeSpan.FromSeconds(.5);
	}
	#endregion
        #region Initialization
		/// <summary>
		/// Load graphics content for the game.
		/// </summary>
		public override void LoadContent() 
		{
			// The animation name must match an Animation id in Config.xml. The Game1 constructor
			// reads that file before it adds this screen.
			base.LoadContent();
			//loads animation
			animation = new AnimatedSprite(Vector2.Zero, Color.White, ScreenManager.SpriteSheet, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 1f, Animation.getAnimation(animationName));
		}
        #endregion
        #region Update and Draw
		/// <summary>
		/// Updates the timer and the animation. When the timer is done,
		/// the background and press start screens are added and this screen is removed.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			
			// ElapsedGameTime.Milliseconds is only the millisecond part of the TimeSpan (0 to
			// 999). If a frame takes 1.2 seconds, the timer is advanced by 200, not 1200.
			waitTimer.Update(gameTime.ElapsedGameTime.Milliseconds);
			
			//updates animation
			animation.Update(gameTime);
			
			// Both title screens are added before this screen removes itself, so the manager is
			// never left without a screen in between.
			if(waitTimer.Done)
			{
				//changes basic setup for game
				ScreenManager.AddScreen(new BackgroundScreen(), null);
				ScreenManager.AddScreen(new PressStartScreen(), null);
				ScreenManager.RemoveScreen(this);
			}
		}


		/// <summary>
		/// Draws the background animation.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			// There are three batches. The first draws text unscaled. The second draws the
			// animation scaled by Global.CameraScale X and Y, with PointClamp so enlarged pixels
			// stay sharp and BackToFront so layer depth orders the sprites. The third is an empty
			// unscaled pass.
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

			//creates a basic Sprite Batch (only renders texture)
			spriteBatch.Begin();
			spriteBatch.DrawString(ScreenManager.Font, "why is this blurry", Vector2.Zero, Color.White);
			spriteBatch.End();

			//basic transformation matrix						rotate around a certain location		Scroll to that location		do not zoom
			Matrix transformationMatrix = Matrix.Identity * Matrix.CreateTranslation(0, 0, 0) * Matrix.CreateRotationZ(0) * Matrix.CreateTranslation(0, 0, 0) * Matrix.CreateScale(new Vector3(Global.CameraScale.X, Global.CameraScale.Y, 1));
			//creates a sprite batch which has transformations so the game uses the screen space
			//					Sortmode						Sampler State	Depth Stencil State	Rasterizer State	Effects	Global Transformation Across Screen
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null, transformationMatrix);
			
			//draws animation
			animation.Draw(spriteBatch);
			spriteBatch.End();
			
			//start basic sprite batch again for last bit (which doesn't really have anything)
			spriteBatch.Begin();
			spriteBatch.End();
		}
        #endregion
    }
}
