/*
 * Holds the ambient light color used by the renderer, by default a dim gray of 0.2 per channel
 * with full alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
    public class AmbientLightComponent : RenderableComponent
    {
        public AmbientLightComponent()
        {
            Color = new Vector4(0.2f, 0.2f, 0.2f, 1);
        }

        public Vector4 Color;
    }
}
