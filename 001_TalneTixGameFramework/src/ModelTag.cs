/*
 * Gives each distinct Model a number that stays fixed for the life of the process, using one
 * static list that all tags share, and carries that model's animation data with it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
    public class ModelTag
    {
        public ModelTag(Model model)
        {
            Index = GetModelIndex(model);
        }

        private static int GetModelIndex(Model model)
        {
            // This is a linear search, and a new model goes at the end: the first model seen gets
            // 0, the next gets 1, and a repeated model gets its earlier number.
            int index = m_ModelIndices.IndexOf(model);
            if (index == -1)
            {
                m_ModelIndices.Add(model);
                index = m_ModelIndices.Count - 1;
            }
            return index;
        }
        private static List<Model> m_ModelIndices = new List<Model>();

        public int Index = -1;

        public ModelAnimationData AnimationData;

    }
}
