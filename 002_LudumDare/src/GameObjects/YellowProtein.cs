/*
 * Creates a pickup with a visible model and a sphere body at the part's position and orientation.
 * When that sphere first touches a collidable tagged as the player, the pickup flips the game
 * state's polyp toggle, plays a sound, takes its body out of the physics space and detaches itself
 * from its parent.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TalneTix.GameFramework;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace LudumDare.GameObjects
{
    class YellowProtein : GameObject
    {
        public YellowProtein(PartSettings partSettings, GameObject parent)
            : base("YellowProtein", parent)
        {
            // Both branches load the same model and material; the debug setting only chooses
            // instanced or plain rendering.
            if (!DebugSettings.DisableInstancing)
            {
                InstancedModelComponent model = new InstancedModelComponent();
                model.Model = GetContentManager().Load<Model>("Content/Models/RedProtein");
                model.Material = Nearest<MaterialSetComponent>()["YellowProtein"];
                AddComponent(model);
            }
            else
            {
                ModelComponent model = new ModelComponent();
                model.Model = GetContentManager().Load<Model>("Content/Models/RedProtein");
                model.Material = Nearest<MaterialSetComponent>()["YellowProtein"];
                AddComponent(model);
            }

            EntityComponent ent = new EntityComponent();
            ent.Entity = new Sphere(partSettings.Position, .5f);
            ent.Entity.Orientation = partSettings.Orientation;
            Nearest<PhysicsSpaceComponent>().Space.Add(ent.Entity);
            AddComponent(ent);

            // The collision handler is what later finds and removes this entity through the
            // EntityComponent added above.
            ent.Entity.CollisionInformation.Events.InitialCollisionDetected += InitialCollisionDetected;
        }

        void InitialCollisionDetected(EntityCollidable sender, Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            CollideableTag tag = other.Tag as CollideableTag;

            // Collidables with no tag or another tag type yield null here and are ignored.
            if (tag != null && tag.IsPlayer)
            {
                // The effects run only while the pickup is still attached to a parent.
                if (Parent != null)
                {
                    var state = Nearest<GameStateComponent>();
                    state.PolypToggleState = !state.PolypToggleState;
                    Nearest<SoundBankComponent>().Play("ProteinPickup");
                    // The body leaves the space before the object is detached from its parent.
                    Nearest<PhysicsSpaceComponent>().Space.Remove(Find<EntityComponent>().Entity);
                    Parent.Remove(this);
                }
            }
        }
    }
}
