/*
 * Content-serialized animation clip holding a total duration and a list of keyframes; the
 * parameterless constructor starts with zero duration and no keyframes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TalneTix.GameFramework
{
    public class ModelAnimationClip
    {
        [ContentSerializer]
        public TimeSpan Duration;

        [ContentSerializer]
        public List<ModelKeyframe> Keyframes;

        public ModelAnimationClip()
        {
            Duration = TimeSpan.Zero;
            Keyframes = new List<ModelKeyframe>();
        }
    }
}
