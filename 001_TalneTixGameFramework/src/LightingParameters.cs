/*
 * Picks the lights a renderer uses from a Locator's per-type component lists: the first ambient
 * light, the first directional light and at most two point lights. The locator refills those lists
 * only in its own Update, so this Update reflects whatever the locator last found.
 */
using System.Collections.Generic;

namespace TalneTix.GameFramework
{
	#region Light and camera helpers
	// Holds a references to relevant light and camera information, for convenience.
    public class LightingParameters
    {
        static readonly int MAX_POINT_LIGHT_COUNT = 2;

        public AmbientLightComponent Ambient;
        public DirectionalLightComponent Directional;
        public List<PointLightComponent> Points;

        public LightingParameters()
        {
            Points = new List<PointLightComponent>(MAX_POINT_LIGHT_COUNT);
        }

        public void Update(Locator locator)
        {
            // GetComponents never returns null; a type it has not seen yields a new empty list.
            List<FrameworkComponent> ambientLights = locator.GetComponents(typeof(AmbientLightComponent));
            List<FrameworkComponent> directionalLights = locator.GetComponents(typeof(DirectionalLightComponent));
			List<FrameworkComponent> pointLights = locator.GetComponents(typeof(PointLightComponent));

            // If none are found, Ambient becomes null. The same applies to Directional.
            Ambient = ambientLights.Count > 0 ? (AmbientLightComponent)ambientLights[0] : null;

            Directional = directionalLights.Count > 0 ? (DirectionalLightComponent)directionalLights[0] : null;

            Points.Clear();
            // Example: with five point lights found, only the first two in locator order are kept.
            for (int i = 0; i < pointLights.Count && i < MAX_POINT_LIGHT_COUNT; i++)
            {
                Points.Add((PointLightComponent)pointLights[i]);
            }
        }
    }
	#endregion
}
