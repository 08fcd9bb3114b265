/*
 * Holds the settings for moving along a list of points: a speed, a loop flag, a current position
 * in the list and a second list of vectors. All are exposed through plain get/set properties with
 * no checks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    public class MovePath
    {
        private bool looped;
        private float speed;

        /// <summary>
        /// Starts at 0, and the setter does not check it against the waypoint count.
        /// </summary>
        private int index;
        private List<Vector2> waypoints;

        private List<Vector2> wayPointScales;

        public bool Looped
        {
            get { return looped; }
            set { looped = value; }
        }

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public List<Vector2> Waypoints
        {
            get { return waypoints; }
            set { waypoints = value; }
        }

        public List<Vector2> WaypointScales
        {
            get { return wayPointScales; }
            set { wayPointScales = value; }
        }
        
        /// <summary>
        /// Sets only speed and looped. Both lists stay null until assigned through their
        /// properties.
        /// </summary>
        public MovePath(float speed, bool looped)
        {
            this.speed = speed;
            this.looped = looped;
        }
    }
}
