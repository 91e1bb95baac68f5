/*
 * Static geometry helpers built on XNA bounding volumes and BEPUphysics ray and segment tests.
 * They clip frustum edges to a box and build boxes from point lists or from every model instance a
 * sort manager holds. They also cast points along a direction onto a box's faces and recover near
 * and far distances from a view and projection pair. GetBoxPlanes and GetTriangles turn a box's
 * eight corners into six face planes or twelve face triangles, and the clipping, ray and extrusion
 * methods test against those. Several methods borrow scratch arrays, frustums and triangle lists
 * from Resources pools and give each one back before returning.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.CollisionShapes.ConvexShapes;

namespace TalneTix.GameFramework
{
    public class GeometryUtilities
    {
        public static Matrix IdentityMatrix = Matrix.Identity;

        public static float EPSILON = 0.000001f;

        /// <summary>
        /// Clip the frustum corners
        /// </summary>
        /// <param name="frustum"></param>
        /// <param name="box"></param>
        /// <returns></returns>
        public static List<Vector3> ClipFrustumToBoundingBox(BoundingFrustum frustum, BoundingBox box)
        {
            // Clips the frustum's twelve edges against the box and returns the kept pieces as a
            // flat list, where entries 2k and 2k+1 are the two ends of one segment. XNA lists
            // frustum corners with the near face first (0 to 3) and the far face after (4 to 7).
            Vector3[] corners = frustum.GetCorners();
            // Each consecutive pair is one edge: the four near-face edges, the four far-face
            // edges, then the four edges joining corner i to corner i+4. The list therefore starts
            // with an even count of 24 points.
            List<Vector3> points = new List<Vector3>(new Vector3[]
            {
                corners[0], corners[1], 
                corners[1], corners[2], 
                corners[2], corners[3], 
                corners[3], corners[0],

                corners[4], corners[5], 
                corners[5], corners[6], 
                corners[6], corners[7], 
                corners[7], corners[4],

                corners[0], corners[4], 
                corners[1], corners[5], 
                corners[2], corners[6], 
                corners[3], corners[7]
            });

            Plane[] boxPlanes = GetBoxPlanes(box);
            List<Vector3> retList = new List<Vector3>();
            // Points are taken from the front two at a time, and the even count guarantees the
            // second RemoveAt always has a point to take.
            while (points.Count > 0)
            {
                Vector3 p0 = points[0];
                points.RemoveAt(0);
                Vector3 p1 = points[0];
                points.RemoveAt(0);

                // Comparing against Disjoint makes a point lying exactly on the box surface count
                // as inside.
                bool p0Inside = box.Contains(p0) != ContainmentType.Disjoint;
                bool p1Inside = box.Contains(p1) != ContainmentType.Disjoint;
                // An edge with both ends outside contributes nothing to the result.
                if (!p0Inside && !p1Inside)
                {
                    continue;
                }

                if (p0Inside && p1Inside)
                {
                    retList.Add(p0);
                    retList.Add(p1);
                }
                else
                {
                    // Only the outside end is moved, onto each plane the segment crosses, and each
                    // move shortens the segment tested against the planes after it. The planes are
                    // unbounded, so when several report a hit, the one later in GetBoxPlanes order
                    // sets the final endpoint.
                    foreach (Plane plane in boxPlanes)
                    {
                        Vector3 intersection;
                        bool foundCollision = Toolbox.GetSegmentPlaneIntersection(p0, p1, plane, out intersection);
                        if (foundCollision)
                        {
                            if (p0Inside)
                            {
                                p1 = intersection;
                            }
                            else
                            {
                                p0 = intersection;
                            }
                        }
                    }
                    retList.Add(p0);
                    retList.Add(p1);
                }
            }

            return retList;
        }

        /// <summary>
        /// Returns true when the point lies inside or on the boundary of a BoundingBox or
        /// BoundingFrustum passed as object. The test matches the exact runtime type, so any other
        /// object, including a type derived from BoundingFrustum, gives false. A null argument
        /// throws at the GetType call.
        /// </summary>
        public static bool BoxOrFrustumContains(object boxOrFrustum, Vector3 point)
        {
            ContainmentType containment = ContainmentType.Disjoint;
            if (boxOrFrustum.GetType() == typeof(BoundingBox))
            {
                containment = ((BoundingBox)boxOrFrustum).Contains(point);
            }
            else if (boxOrFrustum.GetType() == typeof(BoundingFrustum))
            {
                containment = ((BoundingFrustum)boxOrFrustum).Contains(point);
            }
            else
            {
                return false;
            }

            if (containment != ContainmentType.Disjoint)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Create a bounding box that contains every point by finding the min/max
        /// of each axis.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static BoundingBox CreateBoundingBoxFromPoints(IList<Vector3> points)
        {
            // Scans once, widening the per-axis min and max with each point. Example: (1,5,-2) and
            // (3,0,4) give Min (1,0,-2) and Max (3,5,4). A null list throws ArgumentNullException
            // and an empty one throws ArgumentException.
            if (points == null)
            {
                throw new ArgumentNullException();
            }
            bool atLeastOnePoint = false;

            // Seeding with the extreme float values lets the first point replace both corners on
            // its own.
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);

            for (int i = 0; i < points.Count; i++)
            {
                Vector3 vector = points[i];
                Vector3.Min(ref min, ref vector, out min);
                Vector3.Max(ref max, ref vector, out max);
                atLeastOnePoint = true;
            }

            if (!atLeastOnePoint)
            {
                throw new ArgumentException("The list of points is empty.");
            }

            return new BoundingBox(min, max);
        }

        /// <summary>
        /// Runs the single-point trace on each point in order.
        /// </summary>
        public static void DebugTransform(IEnumerable<Vector3> points, Matrix view, Matrix projection)
        {
            foreach (Vector3 point in points)
            {
                DebugTransform(point, view, projection);
            }
        }

        /// <summary>
        /// Traces a homogeneous copy of the point (W = 1) through view, projection and the
        /// perspective divide, noting each stage as text.
        /// </summary>
        public static void DebugTransform(Vector3 point, Matrix view, Matrix projection)
        {
            string retString = "";
            Vector4 point4 = new Vector4(point, 1);                
            
            retString += "Orig: " + point4.ToString() + "\n";
            point4 = Vector4.Transform(point4, view);
            retString += "View: " + point4.ToString() + "\n";
            point4 = Vector4.Transform(point4, projection);
            retString += "Proj: " + point4.ToString() + "\n";
            // Dividing by W maps clip space to normalized device coordinates. If W is zero, the
            // components become infinite or NaN.
            point4 /= point4.W;
            retString += "/W: " + point4.ToString() + "\n";
            retString += "-------------------\n";
        }

        /// <summary>
        /// Tests the ray against the six face planes and keeps the nearest hit ahead of the ray,
        /// returning null when no plane is hit. The planes extend past the faces, so the returned
        /// point lies on a face's plane but not necessarily within the box.
        /// </summary>
        public static Vector3? FindIntersection(Ray ray, BoundingBox box)
        {
            Vector3? intersection = null;
            float closestIntersection = float.PositiveInfinity;
            Plane[] planes = GeometryUtilities.GetBoxPlanes(box);
            foreach (Plane plane in planes)
            {
                float? newIntersection = ray.Intersects(plane);
                // The float.Epsilon bound excludes hits at distance zero, so a ray starting on a
                // face's plane looks past that plane.
                if (newIntersection.HasValue
                    && newIntersection.Value < closestIntersection
                    && newIntersection.Value > float.Epsilon)
                {
                    intersection = ray.Position + ray.Direction * newIntersection.Value;
                    closestIntersection = newIntersection.Value;
                }
            }
            return intersection;
        }

        /// <summary>
        /// For each input point, appends the point itself followed by every spot where a ray from
        /// it along extrudeDirection meets one of the box's twelve face triangles. Triangles are
        /// double-sided, so a point inside the box normally gets one extra entry, and a point
        /// outside aiming at the box gets two. A hit on an edge shared by two triangles can add
        /// duplicates. Passing the same list as points and extrudedPoints would clear the input
        /// before it is read.
        /// </summary>
        public static void ExtrudePointsToBoundaries(IList<Vector3> points, Vector3 extrudeDirection,
            BoundingBox boundingBox, ref IList<Vector3> extrudedPoints)
        {
            // The corner array and triangle list come from pools and go back at the end.
            // GetTriangles writes into existing entries, so the pooled list must already hold
            // twelve three-element arrays.
            Vector3[] boundingBoxCorners = Resources.Vector3Array8s.Take();
            List<Vector3[]> boundingBoxTriangles = Resources.BoxOrFrustumTriangleLists.Take();

            boundingBox.GetCorners(boundingBoxCorners);
            GeometryUtilities.GetTriangles(boundingBoxCorners, ref boundingBoxTriangles);
            extrudedPoints.Clear();

            // For every point......
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 p = points[i];
                extrudedPoints.Add(p);
                // Intersect a ray with every possible side.....
                for (int j = 0; j < boundingBoxTriangles.Count; j++)
                {
                    Vector3[] triangle = boundingBoxTriangles[j];
                    RayHit rayHit;
                    // The float.MaxValue length below puts no practical limit on how far along the
                    // direction a hit may be.
                    Ray ray = new Ray(p, extrudeDirection);

                    bool intersectRayTriangle = Toolbox.FindRayTriangleIntersection(ref ray, float.MaxValue, TriangleSidedness.DoubleSided,
                        ref triangle[0], ref triangle[1], ref triangle[2], out rayHit);

                    if (intersectRayTriangle)
                    {
                        extrudedPoints.Add(rayHit.Location);
                    }
                }
            }

            Resources.Vector3Array8s.GiveBack(boundingBoxCorners);
            Resources.BoxOrFrustumTriangleLists.GiveBack(boundingBoxTriangles);
        }

        /// <summary>
        /// Compares every pair once, O(n²), and returns the largest gap, the diameter of the point
        /// set. Example: (0,0,0), (3,4,0) and (1,0,0) give pair distances 5, 1 and about 4.47, so
        /// the result is 5. A null list or fewer than two points gives 0.
        /// </summary>
        public static float GetMaximumDistance(IList<Vector3> points)
        {
            if (points == null || points.Count < 2)
            {
                return 0;
            }

            float maxDistance = 0;
            for (int i = 0; i < points.Count - 1; i++)
            {
                for (int j = i + 1; j < points.Count; j++)
                {
                    float distance = Vector3.Distance(points[i], points[j]);
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                    }
                }
            }
            return maxDistance;
        }

        /// <summary>
        /// Fills the twelve triangles of a box from its eight corners.
        /// </summary>
        /// <param name="corners"></param>
        /// <param name="triangles">Must already be initialized</param>
        public static void GetTriangles(Vector3[] corners, ref List<Vector3[]> triangles)
        {
            // Make sure triangles are the proper
            // ordering for a line sphere collision detection
            // Using the GetCorner method, the corners appear in the following order: 
            //   
            // 2 + - - - - - + 1
            //  /             /|
            // /             / |
            //3 + - - - - - +0 |
            //| |             | |
            //| |             | |
            //| 6 + - - - - | + 5
            //| /             | /       
            //|/              |/
            //7 + - - - - - + 4 

            // For every triangle....
            // Front
            triangles[0][0] = corners[0];
            // Each face is split into two triangles along a diagonal; for this face, triangles 0
            // and 1 share corners 0 and 2.
            triangles[0][1] = corners[1];
            triangles[0][2] = corners[2];
            triangles[1][0] = corners[2];
            triangles[1][1] = corners[3];
            triangles[1][2] = corners[0];
            // Bottom
            triangles[2][0] = corners[0];
            triangles[2][1] = corners[4];
            triangles[2][2] = corners[5];
            triangles[3][0] = corners[5];
            triangles[3][1] = corners[1];
            triangles[3][2] = corners[0];
            // Back
            triangles[4][0] = corners[6];
            triangles[4][1] = corners[5];
            triangles[4][2] = corners[1];
            triangles[5][0] = corners[1];
            triangles[5][1] = corners[2];
            triangles[5][2] = corners[6];
            // Right
            triangles[6][0] = corners[3];
            triangles[6][1] = corners[2];
            triangles[6][2] = corners[6];
            triangles[7][0] = corners[6];
            triangles[7][1] = corners[7];
            triangles[7][2] = corners[3];
            // Left 
            triangles[8][0] = corners[4];
            triangles[8][1] = corners[0];
            triangles[8][2] = corners[3];
            triangles[9][0] = corners[3];
            triangles[9][1] = corners[7];
            triangles[9][2] = corners[4];
            // Top
            triangles[10][0] = corners[5];
            triangles[10][1] = corners[4];
            triangles[10][2] = corners[7];
            triangles[11][0] = corners[7];
            triangles[11][1] = corners[6];
            triangles[11][2] = corners[5];
        }

        /// <summary>
        /// Builds one plane per face from three corners in XNA's GetCorners order, where corners 0
        /// to 3 form one face and 4 to 7 the opposite one. The same six planes drive both edge
        /// clipping and ray intersection.
        /// </summary>
        public static Plane[] GetBoxPlanes(BoundingBox box)
        {
            // Go around the perimeter of the box.
            Vector3[] corners = box.GetCorners();
            Plane[] boxPlanes = new Plane[]
            {
                new Plane(corners[2], corners[1], corners[0]),
                new Plane(corners[1], corners[5], corners[4]),
                new Plane(corners[2], corners[6], corners[5]),
                new Plane(corners[3], corners[7], corners[6]),
                new Plane(corners[0], corners[4], corners[7]),
                new Plane(corners[7], corners[4], corners[5]),
            };
            return boxPlanes;
        }

        /// <summary>
        /// Grows a box around every model instance in the sort manager. Each mesh's bounding sphere
        /// is moved by its bone's absolute transform, then by each instance's world transform,
        /// turned into a box and merged. Boxes built around spheres are looser than the meshes, so
        /// the result can exceed the actual geometry.
        /// </summary>
        public static BoundingBox GetExtents(ModelSortManager sortManager)
        {
            Matrix[] boneTransforms = Resources.MatrixArrays.Take();

            // Starts from an empty box, so the result holds only the scene; a scene with no models
            // gives a zero box at the origin.
            BoundingBox retExtents = new BoundingBox(new Vector3(float.MaxValue), new Vector3(float.MinValue));
            BoundingSphere transformedSphere, combinedInstancesSphere;
            BoundingBox sphereMeshBox;

            Model model = null;
            for (int bufferIndex = 0; bufferIndex < sortManager.InstancedModelBuffers.Count; bufferIndex++)
            {
                WrappedVertexBuffer instanceBuffer = sortManager.InstancedModelBuffers[bufferIndex];
                // Bone transforms are recomputed only when the model differs from the previous
                // buffer's, so consecutive buffers of one model reuse them.
                if (instanceBuffer.Model != model)
                {
                    // The pooled array grows when a model has more bones than it holds, and the
                    // possibly resized array is the one handed back to the pool.
                    if (boneTransforms.Length < instanceBuffer.Model.Bones.Count)
                    {
                        Array.Resize<Matrix>(ref boneTransforms, instanceBuffer.Model.Bones.Count);
                    }
                    instanceBuffer.Model.CopyAbsoluteBoneTransformsTo(boneTransforms);
                    model = instanceBuffer.Model;
                }

                foreach (ModelMesh mesh in instanceBuffer.Model.Meshes)
                {
                    BoundingSphere meshSphere = mesh.BoundingSphere;
                    meshSphere.Transform(ref boneTransforms[mesh.ParentBone.Index], out combinedInstancesSphere);
                    for (int instanceIndex = 0; instanceIndex < instanceBuffer.Instances.Length; instanceIndex++)
                    {
                        combinedInstancesSphere.Transform(ref instanceBuffer.Instances[instanceIndex].Transform, out transformedSphere);
                        BoundingBox.CreateFromSphere(ref transformedSphere, out sphereMeshBox);
                        BoundingBox.CreateMerged(ref retExtents, ref sphereMeshBox, out retExtents);
                    }
                }
            }

            // Clearing the cached model makes the first normal model copy its bone transforms
            // afresh instead of relying on the instanced pass.
            model = null;
            for (int modelIndex = 0; modelIndex < sortManager.NormalModels.Count; modelIndex++)
            {
                List<ModelComponent> modelList = sortManager.NormalModels[modelIndex];
                // Each list in NormalModels is treated as sharing the model of its first entry, so
                // an empty list would throw here.
                Model parentModel = modelList[0].Model;
                if (parentModel != model)
                {
                    if (boneTransforms.Length < parentModel.Bones.Count)
                    {
                        Array.Resize<Matrix>(ref boneTransforms, parentModel.Bones.Count);
                    }
                    parentModel.CopyAbsoluteBoneTransformsTo(boneTransforms);
                    model = parentModel;
                }
                foreach (ModelMesh mesh in parentModel.Meshes)
                {
                    BoundingSphere meshSphere = mesh.BoundingSphere;
                    meshSphere.Transform(ref boneTransforms[mesh.ParentBone.Index], out combinedInstancesSphere);
                    for (int instanceIndex = 0; instanceIndex < modelList.Count; instanceIndex++)
                    {
                        Matrix transform;
                        // Non-instanced components take their world transform from their owner.
                        modelList[instanceIndex].Owner.GetTransform(out transform);
                        combinedInstancesSphere.Transform(ref transform, out transformedSphere);
                        BoundingBox.CreateFromSphere(ref transformedSphere, out sphereMeshBox);
                        BoundingBox.CreateMerged(ref retExtents, ref sphereMeshBox, out retExtents);
                    }
                }
            }

            Resources.MatrixArrays.GiveBack(boneTransforms);

            if (retExtents.Min.X > retExtents.Max.X) retExtents = new BoundingBox();
            return retExtents;
        }


        /// <summary>
        /// Finds the near and far plane distances of a particular View/Projection pair
        /// </summary>
        public static void GetCameraPlanes(Matrix view, Matrix projection,
            out float near, out float far)
        {
            // The frustum and corner array are borrowed from pools and returned before exit, and
            // the frustum is set from view times projection.
            BoundingFrustum cameraFrustum = Resources.BoundingFrustums.Take();
            Vector3[] cameraCorners = Resources.Vector3Array8s.Take();

            cameraFrustum.Matrix = view * projection;
            cameraFrustum.GetCorners(cameraCorners);

            // The near/far are the distances from the camera position
            // to the centers of the near and far planes
            Matrix inverseView = Matrix.Invert(view);
            // The camera position is the translation of the inverted view matrix.
            Vector3 cameraPos = inverseView.Translation;
            // XNA lists near-plane corners first (0 to 3) and far-plane corners after (4 to 7), so
            // averaging each group gives that plane's centre.
            Vector3 nearAverage = (cameraCorners[0] + cameraCorners[1] +
                cameraCorners[2] + cameraCorners[3]) / 4;
            Vector3 farAverage = (cameraCorners[4] + cameraCorners[5] +
                cameraCorners[6] + cameraCorners[7]) / 4;

            // For a centred perspective frustum, these distances equal the projection's near and
            // far values. An off-centre projection gives larger values.
            near = Vector3.Distance(cameraPos, nearAverage);
            far = Vector3.Distance(cameraPos, farAverage);

            Resources.BoundingFrustums.GiveBack(cameraFrustum);
            Resources.Vector3Array8s.GiveBack(cameraCorners);
        }
    }
}
