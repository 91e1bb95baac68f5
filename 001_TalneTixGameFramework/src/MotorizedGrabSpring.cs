using BEPUphysics.Entities;
using BEPUphysics.UpdateableSystems;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Holds an entity by the point it was grabbed at; each space step drives that point toward
    /// GoalPosition.
    /// </summary>
    public class MotorizedGrabSpring : Updateable
    {
        public Vector3 GoalPosition;

        private Entity m_Entity;
        private Vector3 m_LocalGrabOffset;

        public bool IsGrabbing
        {
            get { return m_Entity != null; }
        }

        public void Setup(Entity entity, Vector3 grabLocation)
        {
            m_Entity = entity;
            // Kept in the entity's own frame so the point turns with it.
            m_LocalGrabOffset = Vector3.Transform(grabLocation - entity.Position, Quaternion.Inverse(entity.Orientation));
            GoalPosition = grabLocation;
        }

        public void Release()
        {
            m_Entity = null;
        }

        public override void Update(float dt)
        {
            if (m_Entity == null || dt <= 0)
            {
                return;
            }

            Vector3 grabbedPoint = m_Entity.Position + Vector3.Transform(m_LocalGrabOffset, m_Entity.Orientation);
            // The velocity that closes the gap in one step.
            m_Entity.LinearVelocity = (GoalPosition - grabbedPoint) / dt;
        }
    }
}
