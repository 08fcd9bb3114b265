/*
 * Carries the PlayerIndex of whoever triggered a menu event; it is set at construction and exposed
 * read-only.
 */
using System;
using Microsoft.Xna.Framework;

namespace CurseOfTheCrescentIsleDX.Screens
{
    class PlayerIndexEventArgs : EventArgs
    {
        PlayerIndex playerIndex;


        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }


        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
