/*
 * Ties a Sprite's source rectangle to an Animation. The base constructor takes the animation's
 * current rectangle. Update runs the base rotation and position step first, then passes the
 * elapsed milliseconds and the sprite itself to the animation. SwitchAnimation restarts the
 * animation under a new name and copies its rectangle back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
    public class AnimatedSprite : Sprite, Resettable
    {
        private Animation currentAnimation;
        public AnimatedSprite(Vector2 position, Color color, Texture2D texture, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layer, Animation currentAnimation):
            base(position, color, texture, currentAnimation.SourceRectangle, rotation, origin, scale, spriteEffects, layer)
        {
            this.currentAnimation = currentAnimation;
            // The parameter shadows the field here, so the stored layer is inverted the same way
            // as the Layer setter: a layer of 0.25 is stored as 0.75.
            this.layer = 1.0f - layer;
        }

        public AnimatedSprite(Vector2 position, Texture2D texture, Animation currentAnimation) :
            base(position, texture, currentAnimation.SourceRectangle)
        {
            this.currentAnimation = currentAnimation;
            // Here layer names the field, which the base constructor set to 0, so this sprite
            // always starts with a stored layer of 1.0.
            this.layer = 1.0f - layer;
        }

        public override void SoftReset()
        {
            // The base reset runs first, clearing the source rectangle and setting the stored
            // layer to 1.0.
            base.SoftReset();
            // Reset rewinds the frames of the current animation; their rectangles and durations
            // stay.
            for (int a = 0; a < currentAnimation.FrameCount; a++)
            {
                currentAnimation.FrameList[a].CurrentMilliseconds = 0;
                currentAnimation.FrameList[a].Timer.CurrentMilliseconds = 0;
            }
        }

        public override bool isActive(){ return true; }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (currentAnimation != null)
            {
                currentAnimation.Update(gameTime.ElapsedGameTime.Milliseconds, this);
            }
        }

        public void SwitchAnimation(string animationName)
        {
            // Asking for the name already current does nothing, so that animation is not
            // restarted.
            if (currentAnimation.Name != animationName)
            {
                currentAnimation.setAnimation(animationName);
                currentAnimation.Start();
                sourceRectangle = currentAnimation.SourceRectangle;
            }   
        }

        public Animation CurrentAnimation
        {
            get { return currentAnimation; }
            // Unlike SwitchAnimation, this leaves the sprite's source rectangle as it was.
            set { currentAnimation = value; }
        }
    }
}
