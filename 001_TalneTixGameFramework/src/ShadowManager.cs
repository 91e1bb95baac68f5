/*
 * Computes cascaded shadow map data for a directional light: one square single-channel render
 * target plus a light view, orthographic projection and their product for each cascade.
 * InitializeCascades must run first, because it sizes every per-cascade array and creates the
 * targets on the root object's graphics device. CalculateLightFrusta then fills the matrices from
 * the active camera's frustum, and the getters and properties read them back by cascade index.
 * Cascades are computed from the farthest depth inward, with the camera frustum shrunk toward its
 * near plane at each step.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
    public class ShadowManager
    {
        #region Public members

        public RenderTarget2D[] ShadowTargets;

        #endregion

        #region Private members

        /// <summary>
        /// Edge length in texels of each shadow target; it also sets the texel size used to snap
        /// each light projection.
        /// </summary>
        private static readonly int SHADOW_MAP_SIZE = 1024;
        
        private GameObject m_rootObject;

        /// <summary>
        /// The last entry belongs to the full camera frustum, and ratios of neighbouring entries
        /// shrink that frustum for nearer cascades, so entries are expected to increase and be
        /// nonzero.
        /// </summary>
        private float[] m_CascadeDepths;

        private Matrix[] m_LightViews;
        private Matrix[] m_LightProjections;
        private Matrix[] m_LightViewProjections;

        /// <summary>
        /// Filled by GetCorners with the four near-plane corners in slots 0 to 3 and the four
        /// far-plane corners in slots 4 to 7, an order the shrinking step relies on.
        /// </summary>
        private Vector3[] m_FrustumPoints;

        #endregion
        #region Properties

        public int CascadeCount
        {
            // Valid only after InitializeCascades; before that the backing array is null.
            get { return m_CascadeDepths.Length; }
        }

        public float[] CascadeDepths
        {
            get { return m_CascadeDepths; }
        }

        public Matrix[] LightViewProjections
        {
            get { return m_LightViewProjections; }
        }

        #endregion
        #region Constructor

        public ShadowManager(GameObject rootObject)
        {
            m_rootObject = rootObject;
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Initializes the cascade render targets and depth info.
        /// </summary>
        /// <param name="cascadeDepths">Depths in world space at which cascades occur</param>
        public void InitializeCascades(params float[] cascadeDepths)
        {
            if (ShadowTargets == null)
            {
                ShadowTargets = new RenderTarget2D[cascadeDepths.Length];
            }
            else
            {
                //Need to dispose these and make new ones according to SHADOW_MAP_SIZE.
                for (int i = 0; i < ShadowTargets.Length; ++i)
                {
                    // Old targets are disposed before replacements are created; the array itself
                    // is reused when the cascade count is unchanged.
                    if (ShadowTargets[i] != null && !ShadowTargets[i].IsDisposed)
                    {
                        ShadowTargets[i].Dispose();
                    }
                }

                if (ShadowTargets.Length != cascadeDepths.Length)
                {
                    ShadowTargets = new RenderTarget2D[cascadeDepths.Length];
                }
            }

            for (int i = 0; i < cascadeDepths.Length; ++i)
            {
                ShadowTargets[i] = new RenderTarget2D(m_rootObject.Game.GraphicsDevice, SHADOW_MAP_SIZE, SHADOW_MAP_SIZE, false, SurfaceFormat.Single, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);
            }

            // The array is stored as passed, so a caller that later edits it changes the cascade
            // ratios.
            m_CascadeDepths = cascadeDepths;
            m_LightViews = new Matrix[cascadeDepths.Length];
            m_LightProjections = new Matrix[cascadeDepths.Length];
            m_LightViewProjections = new Matrix[cascadeDepths.Length];

            m_FrustumPoints = new Vector3[8];
        }

        /// <summary>
        /// Calculates the light frusta for subsequent rendering.
        /// </summary>
        public void CalculateLightFrusta(Vector3 lightDirection, BoundingBox sceneExtents)
        {
            // Both objects are borrowed from shared pools and handed back at the end of the
            // method.
            var boundingFrustum = Resources.BoundingFrustums.Take();
            IList<Vector3> lightClippedFrustumPoints = Resources.Vector3Lists.Take();

            CameraComponent camera = m_rootObject.Game.RenderManager.ActiveCamera.Find<CameraComponent>();

            boundingFrustum.Matrix = camera.View * camera.Projection;
            // Starts at the farthest cascade because the untouched camera frustum matches the last
            // depth.
            int currentCascade = m_CascadeDepths.Length - 1;
            boundingFrustum.GetCorners(m_FrustumPoints);
            
            Vector3 nearCentroid = Vector3.Zero;
            for (int j = 0; j < 4; j++)
            {
                nearCentroid += m_FrustumPoints[j];
            }
            nearCentroid /= 4.0f;

            //Get frustum bounding radius in light space, to avoid shadow flickering
            float radius = GeometryUtilities.GetMaximumDistance(m_FrustumPoints) / 2;

            Vector3 lightUp = Vector3.Cross(lightDirection, Vector3.Right);
            
            Vector3 frustumCenter = Vector3.Zero;
            foreach (var point in m_FrustumPoints)
            {
                frustumCenter += point;
            }
            frustumCenter /= m_FrustumPoints.Length;

            while (currentCascade >= 0)
            {
                // This view depends only on the light direction, so every cascade gets the same
                // view and differs only in projection.
                m_LightViews[currentCascade] = Matrix.CreateLookAt(lightDirection,
                                                                   Vector3.Zero,
                                                                   lightUp);

                //Clip frustum points against light space visibility area
                GeometryUtilities.ExtrudePointsToBoundaries(m_FrustumPoints, lightDirection, sceneExtents,
                                                            ref lightClippedFrustumPoints);
                for (int j = 0; j < lightClippedFrustumPoints.Count; j++)
                {
                    lightClippedFrustumPoints[j] = Vector3.Transform(lightClippedFrustumPoints[j], m_LightViews[currentCascade]);
                    // Negating Z turns view-space depth, which runs along negative Z, into
                    // positive distances, so the box's Min.Z and Max.Z serve as near and far
                    // planes.
                    lightClippedFrustumPoints[j] *= new Vector3(1, 1, -1);
                }

                //Snap orthographic frustum to near plane texel alignment
                float texelSize = (radius * 2) / SHADOW_MAP_SIZE;
                Vector3 frustumCenterLS = Vector3.Transform(frustumCenter, m_LightViews[currentCascade]) *
                                          new Vector3(1, 1, -1);
                // Dividing by the texel size, flooring and scaling back snaps the center to the
                // texel grid. For example, radius 50 gives 100 / 1024 ≈ 0.0977; X = 12.3 becomes
                // 125.9, is floored to 125, and returns as about 12.207. Small camera moves
                // therefore shift the shadow map only by whole texels.
                frustumCenterLS /= texelSize;

                //Floor the coordinates so that the texel corner is the anchor
                frustumCenterLS.X = (float)System.Math.Floor(frustumCenterLS.X);
                frustumCenterLS.Y = (float)System.Math.Floor(frustumCenterLS.Y);
                frustumCenterLS.Z = (float)System.Math.Floor(frustumCenterLS.Z);

                //Scale back from texel units to light space units
                frustumCenterLS *= texelSize;

                BoundingBox b = GeometryUtilities.CreateBoundingBoxFromPoints(lightClippedFrustumPoints);
                // X and Y extents come from the snapped center and the radius, which keeps the
                // projection size fixed; only Z comes from the clipped points.
                b.Min.X = frustumCenterLS.X - radius;
                b.Max.X = frustumCenterLS.X + radius;
                b.Min.Y = frustumCenterLS.Y - radius;
                b.Max.Y = frustumCenterLS.Y + radius;

                m_LightProjections[currentCascade] = Matrix.CreateOrthographicOffCenter(
                    b.Min.X,
                    b.Max.X,
                    b.Min.Y,
                    b.Max.Y,
                    b.Min.Z,
                    b.Max.Z);

                m_LightViewProjections[currentCascade] = m_LightViews[currentCascade] * m_LightProjections[currentCascade];

                --currentCascade;

                if (currentCascade >= 0)
                {
                    //Prepare data for next cascade
                    float nextVisibilityDistance = m_CascadeDepths[currentCascade] / m_CascadeDepths[currentCascade + 1];
                    // The ratio of this cascade's depth to the previous one's. With depths {10,
                    // 40} it is 0.25, so the center moves to a quarter of its distance from the
                    // near centroid, and the radius is scaled by the same factor.
                    frustumCenter = ((frustumCenter - nearCentroid) * nextVisibilityDistance) + nearCentroid;
                    // Only the far corners move, each toward its matching near corner; the near
                    // plane stays fixed for every cascade.
                    for (int i = 4; i < 8; i++)
                    {
                        m_FrustumPoints[i] = ((m_FrustumPoints[i] - m_FrustumPoints[i - 4]) * nextVisibilityDistance) +
                                             m_FrustumPoints[i - 4];
                    }
                    radius *= nextVisibilityDistance;
                }
            }

            Resources.BoundingFrustums.GiveBack(boundingFrustum);
            Resources.Vector3Lists.GiveBack((List<Vector3>)lightClippedFrustumPoints);
        }

        /// <summary>
        /// The index must lie in 0 to CascadeCount − 1; the result comes from the most recent
        /// CalculateLightFrusta call.
        /// </summary>
        public Matrix GetProjection(int cascadeIndex)
        {
            return m_LightProjections[cascadeIndex];
        }

        public Matrix GetView(int cascadeIndex)
        {
            return m_LightViews[cascadeIndex];
        }

        public Matrix GetViewProjection(int cascadeIndex)
        {
            return m_LightViewProjections[cascadeIndex];
        }

        #endregion
    }
}
