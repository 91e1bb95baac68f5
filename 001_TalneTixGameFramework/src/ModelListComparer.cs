/*
 * Orders lists of model components by the ModelAndMaterial of each list's first element, so every
 * list compared must be nonempty.
 */
using System.Collections.Generic;

namespace TalneTix.GameFramework
{
    public class ModelListComparer : IComparer<List<ModelComponent>>
    {
        public int Compare(List<ModelComponent> x, List<ModelComponent> y)
        {
            return ModelAndMaterial.Compare(x[0].ModelAndMaterial, y[0].ModelAndMaterial);
        }
    }
}
