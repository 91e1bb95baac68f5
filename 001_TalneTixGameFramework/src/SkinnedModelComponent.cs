/*
 * Plays keyframed skeletal animation for a skinned model and produces the skin matrices returned
 * by GetSkinTransforms. Assigning Model takes animation data from the model's Tag and sizes the
 * three bone arrays to the bind pose. LoadAnimation then selects a clip and resets to the bind
 * pose, Play starts it, and AdvanceAnimation, called each frame, moves ElapsedTime forward. The
 * ElapsedTime setter writes keyframe transforms into the local bone transforms, and
 * UpdateSkinTransforms turns those into absolute matrices and then skin matrices.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
    public class SkinnedModelComponent : ModelComponent
    {
        public ModelAnimationData AnimationData;
        public bool IsPlaying;
        public bool Loop;
        private Matrix[] m_AbsoluteBoneTransforms;
        private Matrix[] m_BoneTransforms;
        private ModelAnimationClip m_Clip;
        private TimeSpan m_ElapsedTime;
        private int m_KeyframeIndex;
        private Matrix[] m_SkinTransforms;

        public override Model Model
        {
            get
            {
                return base.Model;
            }

            set
            {
                // Reassigning the same model returns early, so the bone arrays and the current
                // pose are kept.
                if (base.Model == value)
                {
                    return;
                }

                base.Model = value;

                // If the model has a ModelTag object, and is attached to a ModelAnimationData
                if (base.Model.Tag is ModelAnimationData)
                {
                    AnimationData = base.Model.Tag as ModelAnimationData;
                }
                else if (base.Model.Tag is ModelTag)
                {
                    AnimationData = ((ModelTag)base.Model.Tag).AnimationData;
                }

                m_AbsoluteBoneTransforms = new Matrix[AnimationData.BindPose.Count];
                m_BoneTransforms = new Matrix[AnimationData.BindPose.Count];
                m_SkinTransforms = new Matrix[AnimationData.BindPose.Count];
            }
        }

        public TimeSpan ElapsedTime
        {
            get
            {
                return m_ElapsedTime;
            }

            set
            {
                //  If the properties has been manually jumped back in time, reset it to the beginning.
                if (value < m_ElapsedTime)
                {
                    m_KeyframeIndex = 0;
                    SetToBindPose();
                }

                m_ElapsedTime = value;

                // Read keyframe matrices.
                while (m_KeyframeIndex < m_Clip.Keyframes.Count)
                {
                    var keyframe = m_Clip.Keyframes[m_KeyframeIndex];

                    // Stop when we've read the latest keyframe.
                    if (keyframe.Time > m_ElapsedTime)
                    {
                        break;
                    }

                    m_BoneTransforms[keyframe.Bone] = keyframe.Transform;

                    m_KeyframeIndex++;
                }
            }
        }

        public SkinnedModelComponent()
        {
            Loop = true;
            m_ElapsedTime = TimeSpan.Zero;
            IsPlaying = false;
            m_KeyframeIndex = 0;
        }

        public void AdvanceAnimation(GameTime gameTime)
        {
            if (!IsPlaying)
            {
                return;
            }

            var time = m_ElapsedTime + gameTime.ElapsedGameTime;
            // If we reached the end, loop back to the start.
            if (time > m_Clip.Duration)
            {
                if (Loop)
                {
                    // One duration is subtracted: with a 2 s clip, 1.9 s elapsed and a 0.2 s
                    // frame, time becomes 0.1 s, which is below 1.9 s, so the setter rewinds and
                    // replays from the start.
                    time -= m_Clip.Duration;
                }
                else
                {
                    // If the "loop" is set to false, leave the animation in its last pose and stop the advancement.
                    Stop();
                }
            }

            // After Stop in the non-looping case, this replays every keyframe from zero up to the
            // overshooting time, so the bones end on the clip's final pose while IsPlaying stays
            // false.
            ElapsedTime = time;
            UpdateSkinTransforms();
        }

        public Matrix[] GetSkinTransforms()
        {
            return m_SkinTransforms;
        }

        public void LoadAnimation(string animationName)
        {
            // Reset the animation properties
            m_ElapsedTime = TimeSpan.Zero;
            IsPlaying = false;
            m_KeyframeIndex = 0;

            m_Clip = AnimationData.Animations[animationName];
            SetToBindPose();
        }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        public void SetPose(Matrix[] boneTransforms)
        {
            // Only m_BoneTransforms.Length entries are copied, so the array passed in needs at
            // least that many.
            for (var i = 0; i < m_BoneTransforms.Length; ++i)
            {
                m_BoneTransforms[i] = boneTransforms[i];
            }

            UpdateSkinTransforms();
        }

        public void Stop()
        {
            IsPlaying = false;
            ElapsedTime = TimeSpan.Zero;
        }

        private void UpdateSkinTransforms()
        {
            // Compute absolute bone transforms.
            m_AbsoluteBoneTransforms[0] = m_BoneTransforms[0];
            // Each parent's absolute transform must already be computed, so SkeletonHierarchy must
            // give every bone a parent at a lower index than the bone itself; bone 0 is the root.
            for (var i = 1; i < m_BoneTransforms.Length; ++i)
            {
                var parentBone = AnimationData.SkeletonHierarchy[i];

                m_AbsoluteBoneTransforms[i] = m_BoneTransforms[i] * m_AbsoluteBoneTransforms[parentBone];
            }

            // Compute skin transforms.
            for (var i = 0; i < m_AbsoluteBoneTransforms.Length; ++i)
            {
                // The inverse bind pose moves a vertex into the bone's space before the animated
                // absolute transform moves it back out.
                m_SkinTransforms[i] = AnimationData.InverseBindPose[i] * m_AbsoluteBoneTransforms[i];
            }
        }

        private void SetToBindPose()
        {
            for (var i = 0; i < AnimationData.BindPose.Count; ++i)
            {
                m_BoneTransforms[i] = AnimationData.BindPose[i];
            }
        }
    }
}
