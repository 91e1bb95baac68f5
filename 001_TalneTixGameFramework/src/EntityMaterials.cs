/*
 * Defines shared BEPUphysics friction and bounce materials, and when the type is first used it
 * registers how SlipperyFirm meets each of the others: both frictions are forced to zero and the
 * other material's bounciness is kept. Static field initializers run before the static constructor
 * body, so every material in the array already exists when its pair is registered.
 */
using BEPUphysics.Materials;

namespace TalneTix.GameFramework
{
    public static class EntityMaterials
    {
        static EntityMaterials()
        {
            // SlipperyFirm is left out of the array, so no SlipperyFirm-against-SlipperyFirm pair
            // is added here.
            BEPUphysics.Materials.Material[] staticMaterials =
            {
                NormalFirm,
                NormalHalfBouncy,
                RoughFirm,
                StickyBouncy,
                StickyFirm
            };
            
            foreach (BEPUphysics.Materials.Material material in staticMaterials)
            {
                // For example, StickyBouncy against SlipperyFirm keeps StickyBouncy's bounciness
                // but has no static or kinetic friction.
                MaterialManager.MaterialInteractions.Add(
                    new MaterialPair(material, SlipperyFirm),
                    new InteractionProperties
                    {
                        Bounciness = material.Bounciness,
                        StaticFriction = 0f,
                        KineticFriction = 0f
                    });
            }
        }

        public static BEPUphysics.Materials.Material NormalFirm = new BEPUphysics.Materials.Material(0.8f, 0.6f, 0f);
        public static BEPUphysics.Materials.Material NormalHalfBouncy = new BEPUphysics.Materials.Material(0.8f, 0.6f, 0.4f);
        public static BEPUphysics.Materials.Material RoughFirm = new BEPUphysics.Materials.Material(1f, 1f, 0f);
        public static BEPUphysics.Materials.Material SlipperyFirm = new BEPUphysics.Materials.Material(0, 0, 0);
        public static BEPUphysics.Materials.Material StickyBouncy = new BEPUphysics.Materials.Material(3f, 3f, 1f);
        public static BEPUphysics.Materials.Material StickyFirm = new BEPUphysics.Materials.Material(3f, 3f, 0f);
    }
}
