// Stand-in for the BEPUphysics engine's debug drawer: it loads and draws nothing.
using Microsoft.Xna.Framework;

namespace BEPUphysicsDrawer.Models
{
    public abstract class ModelDrawer
    {
        public bool IsWireframe;

        public void Update() { }

        public void Draw(Matrix view, Matrix projection) { }
    }

    public class BruteModelDrawer : ModelDrawer
    {
        public BruteModelDrawer(Game game) { }
    }
}
