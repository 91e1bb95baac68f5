/*
 * Orders WrappedVertexBuffer objects by their ModelAndMaterial keys through
 * ModelAndMaterial.Compare; ModelSortManager sorts InstancedModelBuffers with it.
 */
using System.Collections.Generic;

namespace TalneTix.GameFramework
{
    public class WrappedBufferComparer : IComparer<WrappedVertexBuffer>
    {
        public WrappedBufferComparer()
        {
        }

        public int Compare(WrappedVertexBuffer x, WrappedVertexBuffer y)
        {
            return ModelAndMaterial.Compare(x.ModelAndMaterial, y.ModelAndMaterial);
        }
    }
}
