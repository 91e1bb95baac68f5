using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TalneTix.GameFramework
{
    public static class Resources
    {
		#region Initialization methods

        /// <summary>
        /// Creates a bounding frustum, used by the Culling function for 
        /// frustum culling.
        /// </summary>
        private static BoundingFrustum BoundingFrustumInitialize()
        {
            // The identity matrix only gives a valid starting shape.
            return new BoundingFrustum(Matrix.Identity);
        }

        /// <summary>
        /// Creates a list of 12 three-vertex arrays (12 triangles composing
        /// a cube), used by the Culling function for frustum culling.
        /// </summary>
        private static List<Vector3[]> BoxOrFrustumTriangleListInitialize()
        {
            // Twelve triangles are two per face of a box's six faces. The three vertex slots of
            // each start at zero.
            List<Vector3[]> vectorList = new List<Vector3[]>(12);
            for (int i = 0; i < 12; i++)
            {
                vectorList.Add(new Vector3[3]);
            }
            return vectorList;
        }

        private static Matrix[] MatrixArrayInitialize()
        {
            // Zero length: a fresh array holds no matrices.
            return new Matrix[0];
        }

        private static Vector3[] Vector3Array3Initialize()
        {
            return new Vector3[3];
        }
        private static Vector3[] Vector3Array8Initialize()
        {
            // Eight slots, one per corner, the count BoundingFrustum.GetCorners and
            // BoundingBox.GetCorners require.
            return new Vector3[8];
        }
        #endregion
        
		#region Static helpers
        public static ResourcePool<BoundingFrustum> BoundingFrustums = new ResourcePool<BoundingFrustum>(BoundingFrustumInitialize);

        // Could potentially make this list exclusive, but reusing the same game object in one frame externally
        // would be a no-no then, as inclusion denotes exclusion, just against itself... conceivably resembles
        // confusion
        public static ResourcePool<List<GameObject>> GameObjectLists = new ResourcePool<List<GameObject>>();
        
        public static ResourcePool<Matrix[]> MatrixArrays = new ResourcePool<Matrix[]>(MatrixArrayInitialize);
        public static ResourcePool<Vector3[]> Vector3Array3s = new ResourcePool<Vector3[]>(Vector3Array3Initialize);
        public static ResourcePool<Vector3[]> Vector3Array8s = new ResourcePool<Vector3[]>(Vector3Array8Initialize);

        public static ResourcePool<List<Vector3>> Vector3Lists = new ResourcePool<List<Vector3>>();

        public static ResourcePool<List<Vector3[]>> BoxOrFrustumTriangleLists = new ResourcePool<List<Vector3[]>>(BoxOrFrustumTriangleListInitialize);
				#endregion
    }
}
