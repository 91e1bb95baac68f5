/*
 * Builds a small red ball as a dynamic physics body with mass 1 and radius 0.25. Its unit sphere
 * model is scaled by the same 0.25, so the drawn ball matches its collider.
 */
using TalneTix.GameFramework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;

namespace LudumDare.GameObjects
{
    class Sample : GameObject
    {
        public Sample(PartSettings partSettings, GameObject parent)
            : base("Ball", parent)
        {
            var model = new ModelComponent();
            model.Model = GetContentManager().Load<Model>("Content/Models/UnitSphere");
            model.Material = Nearest<MaterialSetComponent>()["Red"];

            var entityComponent = new EntityComponent();
            // Passing a mass of 1 makes this sphere a dynamic body that the simulation moves.
            entityComponent.Entity = new Sphere(partSettings.Position, 0.25f, 1);
            entityComponent.Entity.Orientation = partSettings.Orientation;
            Nearest<PhysicsSpaceComponent>().Space.Add(entityComponent.Entity);

            AddComponent(model);
            AddComponent(entityComponent);
            // Scales the model by 0.25, the same value used for the collider radius.
            AddComponent(new PreTransformComponent(Matrix.CreateScale(0.25f)));
        }
    }
}
