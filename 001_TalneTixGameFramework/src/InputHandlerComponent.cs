using System;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Contains callback functions for input handling.
    /// </summary>
    public class InputHandlerComponent : FrameworkComponent
    {
        #region Public members

        /// <summary>
        /// The method to be called when the parent GameObject receives input. The input context is contained in the parent GameObject.
        /// </summary>
        public Action<InputContext> HandleInput;
        /// <summary>
        /// Whether or not the component is active.
        /// </summary>
        public bool IsActive;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new InputHandlerComponent with no callback method bound.
        /// </summary>
        public InputHandlerComponent()
        {
            // Handlers start active even when HandleInput is still null, so callers must check the
            // delegate before invoking it.
            IsActive = true;
        }
        /// <summary>
        /// Constructs a new InputHandlerComponent with a callback method bound.
        /// </summary>
        public InputHandlerComponent(Action<InputContext> handleInputDelegate)
            : this()
        {
            HandleInput = handleInputDelegate;
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Returns true if the specified component is an InputHandlerComponent, and if it is, that it is active.
        /// </summary>
        public static bool HandlerIsActive(FrameworkComponent component)
        {
            // Compares the exact type, so a subclass of InputHandlerComponent returns false. A
            // null component throws here, whereas UpdateableIsActive returns false for null.
            return component.GetType() == typeof(InputHandlerComponent) && ((InputHandlerComponent)component).IsActive;
        }

        #endregion
    }
}
