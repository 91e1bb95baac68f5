/*
 * Builds a red protein pickup that players collect by touching it. The constructor attaches either
 * an instanced or a plain model, depending on a debug flag, then a 0.5-radius physics sphere
 * placed by the part settings. It subscribes to that sphere's first-contact event. When the player
 * touches it, the handler adds one to the game state's red protein count, plays a pickup sound,
 * and takes both the physics body and this object out of the scene.
 */
using TalneTix.GameFramework;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
namespace LudumDare.GameObjects
{
    class RedProtein : GameObject
    {
        public RedProtein(PartSettings partSettings, GameObject parent)
            : base("RedProtein", parent)
        {
            // Both branches load the same model and material; only the component type differs.
            if (!DebugSettings.DisableInstancing)
            {
                var model = new InstancedModelComponent();
                model.Model = GetContentManager().Load<Model>("Content/Models/RedProtein");
                model.Material = Nearest<MaterialSetComponent>()["RedProtein"];
                AddComponent(model);
            }
            else
            {
                var model = new ModelComponent();
                model.Model = GetContentManager().Load<Model>("Content/Models/RedProtein");
                model.Material = Nearest<MaterialSetComponent>()["RedProtein"];
                AddComponent(model);
            }

            var entityComponent = new EntityComponent();
            entityComponent.Entity = new Sphere(partSettings.Position, 0.5f);
            entityComponent.Entity.Orientation = partSettings.Orientation;
            // The sphere joins the physics space before the collision handler is attached, so
            // contact events can fire from the first simulation step.
            Nearest<PhysicsSpaceComponent>().Space.Add(entityComponent.Entity);
            AddComponent(entityComponent);

            entityComponent.Entity.CollisionInformation.Events.InitialCollisionDetected += new InitialCollisionDetectedEventHandler<EntityCollidable>(InitialCollisionDetected);
        }

        void InitialCollisionDetected(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            // Bodies without a CollideableTag, or tagged as non-players, are ignored.
            CollideableTag tag = other.Tag as CollideableTag;
            if (tag != null)
            {
                if (tag.IsPlayer)
                {
                    // Pickup runs only while the object still has a parent to detach from.
                    if(Parent != null)
                    {
                        Nearest<GameStateComponent>().RedProteins++;
                        Nearest<SoundBankComponent>().Play("ProteinPickup");
                        // The body leaves the physics space before the object is removed from its
                        // parent.
                        Nearest<PhysicsSpaceComponent>().Space.Remove(Find<EntityComponent>().Entity);
                        Parent.Remove(this);
                    }
                }
                
            }
        }
    }
}
