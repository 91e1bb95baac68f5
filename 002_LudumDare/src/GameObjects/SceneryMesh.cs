/*
 * Builds a static collision mesh from the part's vertex and index data and adds it to the nearest
 * physics space, giving the scene solid geometry without attaching any model component.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TalneTix.GameFramework;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Materials;
using BEPUphysics.Entities;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace LudumDare.GameObjects
{
    class SceneryMesh : GameObject
    {
        public SceneryMesh(PartSettings partSettings, GameObject parent)
            : base("SceneryMesh", parent)
        {
            StaticMesh staticMesh = new StaticMesh(partSettings.Vertices, partSettings.Indices);
            // The mesh goes straight into the space rather than into an EntityComponent, so this
            // object keeps no reference to it.
            Nearest<PhysicsSpaceComponent>().Space.Add(staticMesh);
        }
    }
}
