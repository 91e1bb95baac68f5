/*
 * Pairs model and material indices as the grouping key ModelSortManager uses to batch components.
 * Equality requires both fields to match, and Compare orders by model first, then material.
 */
using System;

namespace TalneTix.GameFramework
{
    public struct ModelAndMaterial : IEquatable<ModelAndMaterial>
    {
        public int ModelIndex;
        public int MaterialIndex;

        public ModelAndMaterial(int modelIndex, int materialIndex)
        {
            ModelIndex = modelIndex;
            MaterialIndex = materialIndex;
        }

        public bool Equals(ModelAndMaterial other)
        {
            return other.ModelIndex == ModelIndex && other.MaterialIndex == MaterialIndex;
        }

        public static int Compare(ModelAndMaterial x, ModelAndMaterial y)
        {
            // Example: (1,3) scores 65539 and (2,0) scores 131072, so (1,3) sorts first.
            int xScore = x.ModelIndex * 65536 + x.MaterialIndex;
            int yScore = y.ModelIndex * 65536 + y.MaterialIndex;
            return xScore - yScore;
        }
    }
}
