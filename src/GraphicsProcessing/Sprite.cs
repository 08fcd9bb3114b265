/*
 * Holds the drawing state for one texture region and hands it to SpriteBatch.Draw. Update advances
 * rotation by RotateAmount on each call and caches positionR, the whole-pixel sum of origin,
 * position and render offset. Draw uses that cached value, so changes to Position or Origin show
 * only after the next Update, while setting RenderOffset recomputes it at once. SoftReset returns
 * all fields but the texture and positionR to defaults.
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
    public class Sprite:Resettable
    {
        protected Texture2D texture;
        protected Vector2 position;
        /// <summary>
        /// Render position in whole pixels; it is writable, but Update and the RenderOffset setter
        /// overwrite it.
        /// </summary>
        public Vector2 positionR;
        protected Vector2 renderOffset;
        protected Rectangle sourceRectangle;
        protected Color color;
        protected float rotation,layer;
        protected Vector2 origin,scale;
        protected SpriteEffects spriteEffects;
        /// <summary>
        /// Added to rotation on each Update call, regardless of elapsed time; zero means no spin.
        /// </summary>
        private float rotateAmount;

        public Sprite(Vector2 position, Color color, Texture2D texture, Rectangle sourceRectangle, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layer)
        {
            this.texture = texture;
            this.position = position;
            this.sourceRectangle = sourceRectangle;
            this.color = color;
            this.rotation = rotation;
            this.origin = origin;
            this.scale = scale;
            this.spriteEffects = spriteEffects;
            this.layer = layer;
            this.rotateAmount = 0;
            renderOffset = Vector2.Zero;
        }

        public Sprite(Vector2 position, Texture2D texture, Rectangle sourceRectangle)
        {
            this.texture = texture;
            this.position = position;
            this.sourceRectangle = sourceRectangle;
            color = Color.White;
            rotation = 0;
            origin = Vector2.Zero;
            scale = Vector2.One;
            spriteEffects = new SpriteEffects();
            layer = 0;
            this.rotateAmount = 0;
            renderOffset = Vector2.Zero;
        }

        public virtual void Update(GameTime gameTime)
        {
            if (rotateAmount != 0)
            {
                this.rotation += rotateAmount;
            }
            // Adding origin offsets the origin given to Draw, so an unrotated sprite at scale 1
            // has its top-left at position plus render offset. The int casts truncate toward zero,
            // e.g. origin 8, position -3.4 and offset 0 give 4.
            positionR = new Vector2((int)(origin.X + position.X + renderOffset.X), (int)(origin.Y + position.Y + renderOffset.Y));
        }

        public virtual void SoftReset()
        {
            this.position = Vector2.Zero;
            this.sourceRectangle = new Rectangle();
            color = Color.White;
            rotation = 0;
            origin = Vector2.Zero;
            scale = Vector2.One;
            spriteEffects = new SpriteEffects();
            layer = 0;
            this.rotateAmount = 0;
            renderOffset = Vector2.Zero;
            // The stored layer ends at 1.0, which the inverting Layer setter would produce from a
            // value of 0.
            layer = 1.0f;
        }

        public virtual bool isActive() { return true; }

        public virtual void Draw(SpriteBatch drawer)
        {
            // Uses the cached positionR rather than position, and passes the stored layer as the
            // layer depth.
            drawer.Draw(texture, positionR, sourceRectangle, color, rotation, origin, scale, spriteEffects, layer);
        }

        public float Layer
        {
            get { return layer; }
            // Stores 1 minus the value while the getter returns the stored number, so setting 0.3
            // reads back 0.7.
            set { layer = 1.0f - value; }
        }

        public Vector2 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public Vector2 Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        public SpriteEffects SpriteEffectsRef
        {
            get { return spriteEffects; }
            set { spriteEffects = value; }
        }


        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public Rectangle SourceRectangle
        {
            get { return sourceRectangle; }
            set { sourceRectangle = value; }
        }

        public virtual Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        public float RotateAmount
        {
            get { return rotateAmount; }
            set { rotateAmount = value; }
        }

        public Vector2 RenderOffset
        {
            get { return renderOffset; }
            // Recomputes positionR with the same formula as Update, so an offset change shows on
            // the next Draw without waiting for Update.
            set { renderOffset = value; positionR = new Vector2((int)(origin.X + position.X + renderOffset.X), (int)(origin.Y + position.Y + renderOffset.Y)); }
        }
    }
}
