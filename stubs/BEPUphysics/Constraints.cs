// Stand-in for the BEPUphysics engine: joints measure how far their bodies have drifted but never
// pull them back; updateables are stepped by the space.
using System;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;

namespace BEPUphysics.UpdateableSystems
{
    public abstract class Updateable : ISpaceObject
    {
        public Space Space { get; set; }

        public abstract void Update(float dt);
    }
}

namespace BEPUphysics.Constraints
{
    public class SolverUpdateable : ISpaceObject
    {
        public Space Space { get; set; }
    }

    /// <summary>
    /// Remembers where B sat in A's frame when made.
    /// </summary>
    public class BallSocketJoint
    {
        private Entity m_A, m_B;
        private Vector3 m_LocalOffset;

        public BallSocketJoint(Entity a, Entity b)
        {
            m_A = a;
            m_B = b;
            if (a != null && b != null)
                m_LocalOffset = Vector3.Transform(b.Position - a.Position, Quaternion.Inverse(a.Orientation));
        }

        /// <summary>
        /// From where B should be to where it is.
        /// </summary>
        public Vector3 Error
        {
            get
            {
                if (m_A == null || m_B == null) return Vector3.Zero;
                return m_B.Position - (m_A.Position + Vector3.Transform(m_LocalOffset, m_A.Orientation));
            }
        }
    }

    /// <summary>
    /// Remembers B's rotation relative to A when made.
    /// </summary>
    public class NoRotationJoint
    {
        private Entity m_A, m_B;
        private Quaternion m_InitialRelative;

        public NoRotationJoint(Entity a, Entity b)
        {
            m_A = a;
            m_B = b;
            if (a != null && b != null) m_InitialRelative = Relative();
        }

        /// <summary>
        /// Axis times angle of B's rotation relative to A since the joint was made.
        /// </summary>
        public Vector3 Error
        {
            get
            {
                if (m_A == null || m_B == null) return Vector3.Zero;
                Quaternion change = Relative() * Quaternion.Inverse(m_InitialRelative);
                if (change.W < 0) change = -change;
                Vector3 axis = new Vector3(change.X, change.Y, change.Z);
                float sine = axis.Length();
                if (sine < 1e-7f) return Vector3.Zero;
                return axis / sine * 2 * (float)Math.Atan2(sine, change.W);
            }
        }

        private Quaternion Relative()
        {
            return Quaternion.Inverse(m_A.Orientation) * m_B.Orientation;
        }
    }
}

namespace BEPUphysics.Constraints.SolverGroups
{
    public class WeldJoint : SolverUpdateable
    {
        public BallSocketJoint BallSocketJoint;
        public NoRotationJoint NoRotationJoint;

        public WeldJoint() : this(null, null) { }

        public WeldJoint(Entity connectionA, Entity connectionB)
        {
            BallSocketJoint = new BallSocketJoint(connectionA, connectionB);
            NoRotationJoint = new NoRotationJoint(connectionA, connectionB);
        }
    }
}
