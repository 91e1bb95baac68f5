/*
 * Implements a camera that sits at its own sphere entity's position and looks at a point. The
 * point is either fixed or read on each update from a target object's EntityComponent. OnUpdate is
 * registered through an UpdateableComponent and writes only View and ViewInverse; no projection is
 * set here.
 */
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class FixedCamera : GameObject
    {
        public GameObject TargetObject;
        public Vector3 TargetPoint;

        CameraComponent m_CameraComponent;
        EntityComponent m_CameraEntity;

        /// <summary>
        /// Reads and writes the position of the sphere created in the constructor.
        /// </summary>
        public Vector3 Position
        {
            get { return m_CameraEntity.Entity.Position; }
            set { m_CameraEntity.Entity.Position = value; }
        }

        public FixedCamera()
            : base("FixedCamera")
        {
            m_CameraComponent = new CameraComponent();
            AddComponent(m_CameraComponent);

            m_CameraEntity = new EntityComponent();
            m_CameraEntity.Entity = new BEPUphysics.Entities.Prefabs.Sphere(Vector3.Zero, 1.0f);
            AddComponent(m_CameraEntity);

            TargetObject = null;
            TargetPoint = Vector3.Zero;

            UpdateableComponent update = new UpdateableComponent();
            update.OnUpdate = OnUpdate;
            AddComponent(update);
        }

        public FixedCamera(GameObject target)
            : this()
        {
            TargetObject = target;
        }

        public FixedCamera(Vector3 point)
            : this()
        {
            TargetObject = null;
            TargetPoint = point;
        }

        void OnUpdate(GameTime gameTime)
        {
            if (TargetObject != null)
            {
                // Tracking overwrites TargetPoint on each update, so a value set by hand is lost
                // while TargetObject is non-null; the target must have an EntityComponent.
                TargetPoint = TargetObject.Find<EntityComponent>().Entity.Position;
            }
            // Update view matrices and inverses.
            m_CameraComponent.View = Matrix.CreateLookAt(Position, TargetPoint, Vector3.Up);
            m_CameraComponent.ViewInverse = Matrix.Invert(m_CameraComponent.View);
        }
    }
}
