/*
 * Holds render data for a sky cube: a cube texture, an orientation matrix starting at identity and
 * an RGBA tint starting at opaque white. The second constructor attaches the component to its
 * parent.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class SkyCubeComponent : RenderableComponent
    {
        public TextureCube CubeTexture;
        public Matrix Orientation;
        public Vector4 Tint;

        public SkyCubeComponent()
        {
            Orientation = Matrix.Identity;
            Tint = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        }

        public SkyCubeComponent(GameObject parent)
            : this()
        {
            parent.AddComponent(this);
        }
    }
}
