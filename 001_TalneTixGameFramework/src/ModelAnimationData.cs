/*
 * Holds animation clips by name and skeleton data (bind pose, absolute bind pose, inverse bind
 * pose and hierarchy), all marked for content serialization. ModelSortManager finds an instance in
 * a model's Tag and moves it into a ModelTag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace TalneTix.GameFramework
{
    public class ModelAnimationData
    {
        [ContentSerializer]
        public Dictionary<string, ModelAnimationClip> Animations;

        [ContentSerializer]
        public List<Matrix> BindPose;

        [ContentSerializer]
        public List<Matrix> BindPoseAbsolute;

        [ContentSerializer]
        public List<Matrix> InverseBindPose;

        [ContentSerializer]
        public List<int> SkeletonHierarchy;

        public ModelAnimationData()
        {
            // Every collection starts empty rather than null.
            Animations = new Dictionary<string, ModelAnimationClip>();
            BindPose = new List<Matrix>();
            BindPoseAbsolute = new List<Matrix>();
            InverseBindPose = new List<Matrix>();
            SkeletonHierarchy = new List<int>();
        }
    }
}
