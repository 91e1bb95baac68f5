// Stand-in for the BEPUphysics engine: entities are spheres that a Space moves.
using BEPUphysics.Collidables.MobileCollidables;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
    public class Entity : ISpaceObject
    {
        public Vector3 Position;
        public Quaternion Orientation = Quaternion.Identity;
        public Vector3 LinearVelocity;
        public float LinearDamping = .03f;
        public bool IsAffectedByGravity = true;
        public object Tag;
        public EntityCollidable CollisionInformation;

        internal float Radius;
        private float m_Mass;

        protected Entity(Vector3 position, float radius, float mass)
        {
            Position = position;
            Radius = radius;
            m_Mass = mass;
            CollisionInformation = new EntityCollidable(this);
        }

        public Space Space { get; set; }

        /// <summary>
        /// An entity with mass is dynamic; one without is kinematic and moves only when set.
        /// </summary>
        public bool IsDynamic
        {
            get { return m_Mass > 0; }
        }

        /// <summary>
        /// Rotation then translation.
        /// </summary>
        public Matrix WorldTransform
        {
            get { return Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position); }
        }

        public void ApplyImpulse(Vector3 location, Vector3 impulse)
        {
            if (IsDynamic) LinearVelocity += impulse / m_Mass;
        }
    }
}

namespace BEPUphysics.Entities.Prefabs
{
    public class Sphere : Entity
    {
        public Sphere(Vector3 position, float radius) : base(position, radius, 0) { }

        public Sphere(Vector3 position, float radius, float mass) : base(position, radius, mass) { }
    }
}
