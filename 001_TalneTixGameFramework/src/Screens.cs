using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    #region Screen Types

    /// <summary>
    /// The buttons on a mouse
    /// </summary>
    public enum MouseButton
    {
        /// <summary>
        /// Left, Middle and Right take the default values 0, 1 and 2.
        /// </summary>
        Left,
        Middle,
        Right
    }

    /// <summary>
    /// The different ways a screen can be transitioned on or off
    /// </summary>
    public enum ScreenTransitionState
    {
        On,
        Off,
        TransitioningOn,
        TransitioningOff,
        /// <summary>
        /// Unlike TransitioningOff, this also applies to all the other screens.
        /// </summary>
        TransitioningOffAll
    }

    /// <summary>
    /// How text will be aligned horizontally on drawing
    /// </summary>
    public enum TextHorizontalAlignment
    {
        /// <summary>
        /// Left, Center and Right take 0, 1 and 2; Left is the default value.
        /// </summary>
        Left,
        Center,
        Right
    }

    #endregion

}
