using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Contains the input states for the game window/canvas.
    /// </summary>
    public class InputContext
    {
        #region Public members

        /// <summary>
        /// An array of all 4 Xbox360 gamepad states available in Xna's framework.
        /// </summary>
        public GamePadState[] CurrentGamePadStates;   
        /// <summary>
        /// The current keyboard state.
        /// </summary>
        public KeyboardState CurrentKeyboardState;    
        /// <summary>
        /// The current mouse state.
        /// </summary>
        public MouseState CurrentMouseState;            
        
        /// <summary>
        /// An array of all 4 Xbox360 gamepad states available in Xna's framework, taken on the previous frame.
        /// </summary>
        public GamePadState[] LastGamePadStates;
        /// <summary>
        /// The keyboard state on the previous frame.
        /// </summary>
        public KeyboardState LastKeyboardState;
        /// <summary>
        /// The mouse state on the previous frame.
        /// </summary>
        public MouseState LastMouseState;

        /// <summary>
        /// The current time according to the game loop.
        /// </summary>
        public GameTime CurrentGameTime;

        #endregion
        #region Constructor

        /// <summary>
        /// Both arrays hold four entries because each index is cast to PlayerIndex One through
        /// Four. Before the first Update every state is a default one with nothing pressed. So a
        /// key already held on the first frame reads as a single press.
        /// </summary>
        public InputContext()
        {
            // The size must stay 4: a larger index would give an undefined PlayerIndex in the
            // loops and in GamePad.GetState.
            CurrentGamePadStates = new GamePadState[4];
            LastGamePadStates = new GamePadState[4];

            CurrentKeyboardState = new KeyboardState();
            LastKeyboardState = new KeyboardState();

            CurrentMouseState = new MouseState();
            LastMouseState = new MouseState();

            // A placeholder until Update stores the loop's real GameTime.
            CurrentGameTime = new GameTime();
        }

        #endregion

        #region IsDown methods

        /// <summary>
        /// Checks to see if the specified key is down.
        /// </summary>
        public bool IsDown(Keys key)
        {            
            if (CurrentKeyboardState.IsKeyDown(key))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Checks to see if the specified button is down on any controller.
        /// </summary>
        public bool IsDown(Buttons button)
        {
            // Returns on the first pad with the button down, so which player pressed it is not
            // reported.
            for (int i = 0; i < CurrentGamePadStates.Length; ++i)
            {
                if (IsDown(button, (PlayerIndex)i))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Checks to see if the specified button is down on the specified controller.
        /// </summary>
        public bool IsDown(Buttons button, PlayerIndex playerIndex)
        {            
            // A value outside One to Four indexes past the four-entry arrays and throws.
            int index = (int)playerIndex;

            if (CurrentGamePadStates[index].IsButtonDown(button))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Checks to see if the specified button is down.
        /// </summary>
        public bool IsDown(MouseButton button)
        {
            // Any MouseButton value not listed falls through and reports not pressed.
            switch (button)
            {
                case MouseButton.Left:
                    return CurrentMouseState.LeftButton == ButtonState.Pressed;
                case MouseButton.Middle:
                    return CurrentMouseState.MiddleButton == ButtonState.Pressed;
                case MouseButton.Right:
                    return CurrentMouseState.RightButton == ButtonState.Pressed;
            }

            return false;
        }

        #endregion

        #region IsSinglePress methods

        /// <summary>
        /// Checks to see if a key is down on the current frame but up on the last.
        /// </summary>
        public bool IsSinglePress(Keys key)
        {
            // True only on the first frame of a hold. This relies on Update running once per
            // frame; skipped or repeated calls shift which frame sees the edge.
            if (CurrentKeyboardState.IsKeyDown(key) && LastKeyboardState.IsKeyUp(key))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Checks to see if a button is down on the current frame but up on the last on the specified controller.
        /// </summary>
        public bool IsSinglePress(Buttons button, PlayerIndex playerIndex)
        {
            //Convert to a usable index
            int index = (int)playerIndex;

            // Compares the same pad index in both arrays, so presses on different pads never
            // combine.
            if (CurrentGamePadStates[index].IsButtonDown(button) && LastGamePadStates[index].IsButtonUp(button))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Checks to see if a button is down on the current frame but up on the last on any controller.
        /// </summary>
        public bool IsSinglePress(Buttons button)
        {
            //Loop through the gamepad states
            for (int i = 0; i < CurrentGamePadStates.Length; ++i)
            {
                //Call the above method
                if (IsSinglePress(button, (PlayerIndex)i))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Checks to see if a button is down on the current frame but up on the last.
        /// </summary>
        public bool IsSinglePress(MouseButton button)
        {
            // As with IsDown, an unlisted MouseButton value returns false.
            switch (button)
            {
                case MouseButton.Left:
                    return CurrentMouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Released;
                case MouseButton.Middle:
                    return CurrentMouseState.MiddleButton == ButtonState.Pressed && LastMouseState.MiddleButton == ButtonState.Released;
                case MouseButton.Right:
                    return CurrentMouseState.RightButton == ButtonState.Pressed && LastMouseState.RightButton == ButtonState.Released;
            }

            return false;
        }

        #endregion

        #region Update

        /// <summary>
        /// Updates the inputs states, and saves them to the "last" states accordingly.
        /// </summary>
        public void Update(GameTime gameTime, GamePadDeadZone deadZoneMode)
        {
            //Save the game time
            CurrentGameTime = gameTime;

            //Update the gamepad states
            for (int i = 0; i < CurrentGamePadStates.Length; ++i)
            {
                // Copy the old state into Last before reading the new one. Reversed, Last would
                // equal Current and no single press would ever be seen.
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i, deadZoneMode);
            }

            //Update the keyboard states
            LastKeyboardState = CurrentKeyboardState;
            // The same copy-then-read order applies to the keyboard.
            CurrentKeyboardState = Keyboard.GetState();

            //Update the mouse states
            LastMouseState = CurrentMouseState;
            // The mouse state includes position, so Last and Current also give this frame's
            // movement.
            CurrentMouseState = Mouse.GetState();
        }

        #endregion
    }
}
