// Stand-in for the BEPUphysics engine: material data only, registered as the callers do.
using System.Collections.Generic;

namespace BEPUphysics.Materials
{
    public class Material
    {
        public float StaticFriction;
        public float KineticFriction;
        public float Bounciness;

        public Material(float staticFriction, float kineticFriction, float bounciness)
        {
            StaticFriction = staticFriction;
            KineticFriction = kineticFriction;
            Bounciness = bounciness;
        }
    }

    /// <summary>
    /// Two pairs of the same materials are equal keys.
    /// </summary>
    public struct MaterialPair
    {
        public Material MaterialA;
        public Material MaterialB;

        public MaterialPair(Material a, Material b)
        {
            MaterialA = a;
            MaterialB = b;
        }
    }

    public class InteractionProperties
    {
        public float Bounciness;
        public float StaticFriction;
        public float KineticFriction;
    }

    public static class MaterialManager
    {
        public static Dictionary<MaterialPair, InteractionProperties> MaterialInteractions = new Dictionary<MaterialPair, InteractionProperties>();
    }
}
