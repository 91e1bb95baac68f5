// Stand-in for the BEPUphysics engine: the collidables, their rules and their contact events.
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;

namespace BEPUphysics.CollisionRuleManagement
{
    public enum CollisionRule { Defer, Normal, NoBroadPhase }

    public class CollisionRules
    {
        public CollisionRule Personal = CollisionRule.Defer;
    }
}

namespace BEPUphysics.BroadPhaseSystems
{
    public class BroadPhaseEntry
    {
        public CollisionRules CollisionRules = new CollisionRules();
        public object Tag;
    }
}

namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
    /// <summary>
    /// An empty class that can be constructed here; the engine's pair handlers are abstract and
    /// carry the pair's contact data.
    /// </summary>
    public class CollidablePairHandler { }
}

namespace BEPUphysics.CollisionShapes.ConvexShapes
{
    public enum TriangleSidedness { DoubleSided, Clockwise, Counterclockwise }
}

namespace BEPUphysics.Collidables
{
    public class Collidable : BroadPhaseEntry { }

    /// <summary>
    /// A triangle list: each three indices make one triangle.
    /// </summary>
    public class StaticMesh : Collidable, ISpaceObject
    {
        internal Vector3[] Vertices;
        internal int[] Indices;

        public StaticMesh(Vector3[] vertices, int[] indices)
        {
            Vertices = vertices;
            Indices = indices;
        }

        public Space Space { get; set; }
    }
}

namespace BEPUphysics.Collidables.Events
{
    public delegate void InitialCollisionDetectedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

    public class ContactEventManager<T>
    {
        public event InitialCollisionDetectedEventHandler<T> InitialCollisionDetected;

        internal void OnInitialCollisionDetected(T sender, Collidable other, CollidablePairHandler pair)
        {
            InitialCollisionDetected?.Invoke(sender, other, pair);
        }
    }
}

namespace BEPUphysics.Collidables.MobileCollidables
{
    public class EntityCollidable : Collidable
    {
        public Entity Entity;
        public Events.ContactEventManager<EntityCollidable> Events = new Events.ContactEventManager<EntityCollidable>();

        public EntityCollidable(Entity entity)
        {
            Entity = entity;
        }
    }
}
