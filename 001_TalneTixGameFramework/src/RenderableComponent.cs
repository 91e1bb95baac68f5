/*
 * A base for drawable components with a Visible flag, plus a point light derived from it.
 * IsVisible matches the Func<FrameworkComponent, bool> shape, so it can act as a filter over any
 * component.
 */
namespace TalneTix.GameFramework
{
    public class RenderableComponent : FrameworkComponent
    {
        #region Public Fields
        public bool Visible;
        #endregion

        #region Public Constructors
        public RenderableComponent()
        {
            Visible = true;
        }
        #endregion

        #region Public Static Methods
        public static bool IsVisible(FrameworkComponent component)
        {
            RenderableComponent renderableComponent = component as RenderableComponent;
            // Returns false for null and for any component that is not a RenderableComponent.
            return (renderableComponent != null && renderableComponent.Visible);
        }
        #endregion
    }

    public class PointLightComponent : RenderableComponent
    {
        public Microsoft.Xna.Framework.Vector3 Position;
        public Microsoft.Xna.Framework.Vector4 Color;
        public float Radius;

        public PointLightComponent() {
            Position = new Microsoft.Xna.Framework.Vector3(1,1,1);
            Color = new Microsoft.Xna.Framework.Vector4(1,1,1,1);
            // Defaults: a white light at (1,1,1) with a radius of 10.
            Radius = 10.0f;
        }
    }
}
