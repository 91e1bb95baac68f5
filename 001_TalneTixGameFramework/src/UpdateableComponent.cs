using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Contains a callback function for per-frame updates.
    /// </summary>
    public class UpdateableComponent : FrameworkComponent
    {
        #region Public members

        /// <summary>
        /// Whether or not the component is active.
        /// </summary>
        public bool IsActive;

        /// <summary>
        /// The method to be called when the parent GameObject is updated.
        /// </summary>
        public UpdateHandler OnUpdate;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new UpdateableComponent with no callback method bound.
        /// </summary>
        public UpdateableComponent()
        {
            // Components start active even when OnUpdate is still null, so callers must check the
            // delegate before invoking it.
            IsActive = true;
        }
        /// <summary>
        /// Constructs a new UpdateableComponent with a callback method bound.
        /// </summary>
        public UpdateableComponent(UpdateHandler updateDelegate)
            : this()
        {
            OnUpdate = updateDelegate;
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Returns true if the specified component is an UpdateableComponent, and if it is, that it is active.
        /// </summary>
        public static bool UpdateableIsActive(FrameworkComponent component)
        {
            // Using 'as' lets subclasses count, and a null component yields false instead of
            // throwing.
            UpdateableComponent updateable = component as UpdateableComponent;

            return updateable != null && updateable.IsActive;
        }

        #endregion

        #region Public inner classes

        /// <summary>
        /// Callbacks receive the game time passed to the owner's update.
        /// </summary>
        public delegate void UpdateHandler(GameTime gameTime);

        #endregion
    }
}
