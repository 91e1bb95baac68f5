/*
 * Renderable component carrying a model, one default material, per-mesh materials keyed by name,
 * and a mesh name filter whose mode starts at DrawSelected.
 */
using BEPUphysics.Entities.Prefabs;
using BEPUphysicsDrawer.Models;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace TalneTix.GameFramework
{
    public class ModelComponent : RenderableComponent
    {
        public Material Material;
        public IDictionary<string, Material> MeshMaterials;
        public ModelAndMaterial ModelAndMaterial;
        public string[] MeshFilter;
        public MeshFilterMode MeshFilterMode;
        private string m_ModelName;

        public override string ToString()
        {
            // The name is computed once and cached, so changing Model afterwards does not change
            // what ToString returns.
            if (m_ModelName != null)
            {
                return m_ModelName;
            }

            // Bone 1's name is used when the model has more than one bone; otherwise the fixed
            // text is cached.
            if (Model != null && Model.Bones.Count > 1)
            {
                m_ModelName = Model.Bones[1].Name;
            }
            else
            {
                m_ModelName = "ModelComponent";
            }
            return m_ModelName;
        }

        public virtual Model Model
        {
            get;
            set;
        }

        public ModelComponent()
        {
            this.Material = null;
            MeshMaterials = new Dictionary<string, Material>();
            this.MeshFilterMode = GameFramework.MeshFilterMode.DrawSelected;
        }
    }
}
