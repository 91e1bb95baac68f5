using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// A ModelKeyframe is a keyframe for a model animation. It contains a bone index specifying which
    /// bone the keyframe is for, a transform to apply to that bone, and the time within the
    /// animation at which to apply that transform.
    /// </summary>
    public class ModelKeyframe
    {
        #region Public members

        /// <summary>
        /// The bone this animation is meant to apply to.
        /// </summary>
        [ContentSerializer]
        public int Bone;

        /// <summary>
        /// The time within the animation to apply this transform.
        /// </summary>
        [ContentSerializer]
        public TimeSpan Time;

        /// <summary>
        /// The basic model transform to use at this time.
        /// </summary>
        [ContentSerializer]
        public Matrix Transform;

        #endregion

        #region Constructor

        /// <summary>
        /// A basic constructor which needs only to be called within the
        /// ContentImporter.
        /// </summary>
        public ModelKeyframe()
        {
            // -1 is not a valid bone index, so a keyframe left at its defaults names no bone. The
            // Identity transform leaves a bone unchanged if applied as is.
            Bone = -1;
            Time = TimeSpan.Zero;
            Transform = Matrix.Identity;
        }

        #endregion
    }
}
