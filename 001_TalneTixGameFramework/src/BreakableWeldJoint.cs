/*
 * A weld joint with a strain limit. CombinedStrain adds the length of the ball-socket part's
 * position error to the length of the no-rotation part's angle error. MaxStrain is the limit that
 * callers compare it against.
 */
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.SolverGroups;

using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public class BreakableWeldJoint : WeldJoint
    {
        const float DEFAULT_MAX_STRAIN = 0.5f;

        public float CombinedStrain
        {
            get
            {
                Vector3 error = this.BallSocketJoint.Error;
                // Example: error lengths of 0.3 and 0.25 give a strain of 0.55, which exceeds the
                // default limit of 0.5.
                return error.Length() + this.NoRotationJoint.Error.Length();
            }
        }


        public float MaxStrain;


        public BreakableWeldJoint()
        {
            MaxStrain = DEFAULT_MAX_STRAIN;
        }
        public BreakableWeldJoint(Entity connectionA, Entity connectionB) : base(connectionA, connectionB)
        {
            MaxStrain = DEFAULT_MAX_STRAIN;
        }
        /// <summary>
        /// Chains to the two-entity constructor, which sets the default limit, and then replaces
        /// that limit with maxStrain.
        /// </summary>
        public BreakableWeldJoint(Entity connectionA, Entity connectionB, float maxStrain) : this(connectionA, connectionB)
        {
            MaxStrain = maxStrain;
        }

    }
}
