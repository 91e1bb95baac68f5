/*
 * Wraps the static ModelAndMaterial.Compare in an IComparer, so anything needing a comparer object
 * can order ModelAndMaterial values.
 */
using System.Collections.Generic;

namespace TalneTix.GameFramework
{
    public class ModelAndMaterialComparer : IComparer<ModelAndMaterial>  {

         public ModelAndMaterialComparer() {}

         public int Compare(ModelAndMaterial x, ModelAndMaterial y)  {
             return ModelAndMaterial.Compare(x, y); 
         }
     }
}
