using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Represents a directional light in the world.
    /// </summary>
    public class DirectionalLightComponent : RenderableComponent
    {
        #region Public members

        /// <summary>
        /// The color of the light!
        /// </summary>
        public Vector4 Color;

        /// <summary>
        /// The direction of the light.
        /// </summary>
        public Vector3 Direction;

        /// <summary>
        /// Shadow casting is on by default for every new light.
        /// </summary>
        public bool ShadowsEnabled;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the DirectionalLight class.
        /// </summary>
        public DirectionalLightComponent()
        {
            // Normalize changes the field in place. (1,1,1) becomes about (0.577, 0.577, 0.577).
            Direction = new Vector3(1, 1, 1);
            Direction.Normalize();

            Color = new Vector4(1, 1, 1, 1);
            // Lights cast shadows unless this is turned off.
            ShadowsEnabled = true;
        }

        #endregion
    }
}
