using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Provides an additional transform for an existing WorldTransformComponent.
    /// </summary>
    public class PostTransformComponent : FrameworkComponent
    {
        #region Public members

        /// <summary>
        /// The world transformation matrix.
        /// </summary>
        public Matrix World;
       
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PostTransformComponent class.
        /// </summary>
        public PostTransformComponent()
        {
            // Identity means a component left unset changes nothing when combined with the world
            // transform.
            World = Matrix.Identity;
        }
        /// <summary>
        /// Initializes a new instance of the PostTransformComponent class.
        /// </summary>
        /// <param name="world">The world matrix.</param>
        public PostTransformComponent(Matrix world)
            : this()
        {
            // this() sets Identity first, then the given matrix replaces it.
            World = world;
        }

        #endregion
    }
}
