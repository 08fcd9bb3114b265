using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CurseOfTheCrescentIsleDX.Common;

namespace CurseOfTheCrescentIsleDX.GraphicsProcessing
{
    /// <summary>
    /// A named list of frames played in order. Each sprite owns its own Animation, so
    /// getAnimation always builds a new one.
    /// </summary>
    public class Animation
    {
        private string name;
        private List<Frame> frameList;
        private int currentFrameIndex;
        private bool looped = true;
        private bool holdLastFrame = false;

        private Animation(string name)
        {
            setAnimation(name);
        }

        /// <summary>
        /// The frames Config.xml lists for the name; a number it does not list is that one tile.
        /// Any other name is a data error and throws.
        /// </summary>
        public static Animation getAnimation(string name)
        {
            return new Animation(name);
        }

        /// <summary>
        /// Turns this animation into the named one, in place.
        /// </summary>
        public void setAnimation(string name)
        {
            int tileNumber;
            List<string> frameNames;
            if (Global.animationDictionary.ContainsKey(name))
            {
                frameNames = Global.animationDictionary[name];
            }
            else if (int.TryParse(name, out tileNumber))
            {
                frameNames = new List<string> { name };
            }
            else
            {
                throw new ArgumentException("No animation named " + name + " in Config.xml");
            }
            this.name = name;
            frameList = new List<Frame>(frameNames.Count);
            foreach (string frameName in frameNames)
            {
                frameList.Add(Frame.getFrame(frameName));
            }
            currentFrameIndex = 0;
            looped = true;
            holdLastFrame = false;
        }

        /// <summary>
        /// Starts again from the first frame.
        /// </summary>
        public void Start()
        {
            foreach (Frame frame in frameList)
            {
                frame.Timer.Reset();
                frame.CurrentMilliseconds = 0;
            }
            currentFrameIndex = 0;
        }

        public void Update(int elapsedMilliseconds, AnimatedSprite owner)
        {
            Frame frame = frameList[currentFrameIndex];
            frame.Timer.Update(elapsedMilliseconds);
            frame.CurrentMilliseconds += elapsedMilliseconds;
            if (frame.Timer.Done && frame.Timer.MaxMilliseconds > 0)
            {
                frame.Timer.Reset();
                int next = currentFrameIndex + 1;
                if (next >= frameList.Count)
                {
                    // A held or unlooped animation stays on its last frame.
                    next = (looped && !holdLastFrame) ? 0 : frameList.Count - 1;
                }
                if (next != currentFrameIndex)
                {
                    currentFrameIndex = next;
                    frameList[currentFrameIndex].CurrentMilliseconds = 0;
                }
            }
            owner.SourceRectangle = frameList[currentFrameIndex].TextureLocation;
        }

        public string Name
        {
            get { return name; }
        }

        public int FrameCount
        {
            get { return frameList.Count; }
        }

        public List<Frame> FrameList
        {
            get { return frameList; }
        }

        public int CurrentFrameIndex
        {
            get { return currentFrameIndex; }
        }

        public Rectangle SourceRectangle
        {
            get { return frameList[currentFrameIndex].TextureLocation; }
        }

        public bool Looped
        {
            get { return looped; }
            set { looped = value; }
        }

        public bool HoldLastFrame
        {
            get { return holdLastFrame; }
            set { holdLastFrame = value; }
        }
    }
}
