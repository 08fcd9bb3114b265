/*
 * Holds one player's input bindings: a keyboard key and a gamepad button for jump, pickup and
 * throw, and a key plus two gamepad buttons for each of the four directions. The values are fixed
 * by the constructor and read back through getters. Nothing here reads the keyboard or the pad
 * itself.
 */
using Microsoft.Xna.Framework.Input;

namespace CurseOfTheCrescentIsleDX.Gameplay
{
    /// <summary>
    /// The keys and gamepad buttons of one player.
    /// </summary>
    public class ControllerBinding
    {
        /// <summary>
        /// One keyboard key per action and per direction.
        /// </summary>
        private Keys jumpKey, pickupKey, throwKey, upKey, downKey, leftKey, rightKey;
        /// <summary>
        /// Each direction takes two buttons and each action takes one.
        /// </summary>
        private Buttons jumpButton, pickupButton, throwButton, upButton, upButton2, downButton, downButton2, leftButton, leftButton2, rightButton, rightButton2;

        /// <summary>
        /// Parameters come in the order jump, pickup, throw, up, down, left, right, with each key
        /// followed by its button or buttons. Because many neighbouring arguments share a type,
        /// swapping two of them still compiles but binds the wrong control.
        /// </summary>
        public ControllerBinding(Keys jumpKey, Buttons jumpButton, Keys pickupKey, Buttons pickupButton, Keys throwKey, Buttons throwButton,
                                 Keys upKey, Buttons upButton, Buttons upButton2, Keys downKey, Buttons downButton, Buttons downButton2,
                                 Keys leftKey, Buttons leftButton, Buttons leftButton2, Keys rightKey, Buttons rightButton, Buttons rightButton2)
        {
            this.jumpKey = jumpKey;
            this.jumpButton = jumpButton;
            this.pickupKey = pickupKey;
            this.pickupButton = pickupButton;
            this.throwKey = throwKey;
            this.throwButton = throwButton;
            this.upKey = upKey;
            this.upButton = upButton;
            this.upButton2 = upButton2;
            this.downKey = downKey;
            this.downButton = downButton;
            this.downButton2 = downButton2;
            this.leftKey = leftKey;
            this.leftButton = leftButton;
            this.leftButton2 = leftButton2;
            this.rightKey = rightKey;
            this.rightButton = rightButton;
            this.rightButton2 = rightButton2;
        }

        /// <summary>
        /// Read-only getters: a binding cannot be changed once it is built.
        /// </summary>
        public Keys getJumpKey() { return jumpKey; }
        public Buttons getJumpButton() { return jumpButton; }
        public Keys getPickupKey() { return pickupKey; }
        public Buttons getPickupButton() { return pickupButton; }
        public Keys getThrowKey() { return throwKey; }
        public Buttons getThrowButton() { return throwButton; }
        public Keys getUpKey() { return upKey; }
        public Buttons getUpButton() { return upButton; }
        public Buttons getUpButton2() { return upButton2; }
        public Keys getDownKey() { return downKey; }
        public Buttons getDownButton() { return downButton; }
        public Buttons getDownButton2() { return downButton2; }
        public Keys getLeftKey() { return leftKey; }
        public Buttons getLeftButton2() { return leftButton2; }
        public Keys getRightKey() { return rightKey; }
        public Buttons getRightButton2() { return rightButton2; }
    }
}
