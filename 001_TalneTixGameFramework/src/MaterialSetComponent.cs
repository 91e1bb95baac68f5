/*
 * Loads a named set of materials from an XML file holding a serialized List<Material>, and
 * resolves each material's color and normal texture through the owner's content manager. The
 * constructor and Reload both run LoadMaterialSet on the same path. The indexer then looks
 * materials up by name.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Xml.Serialization;

namespace TalneTix.GameFramework
{
    public class MaterialSetComponent : FrameworkComponent
    {
        private Dictionary<string, Material> m_Materials;
        private string m_MaterialsPath;
        private GameObject m_Owner;

        public Material this[string name]
        {
            get
            {
                return m_Materials[name];
            }
        }

        public MaterialSetComponent(GameObject owner, string materialsPath)
        {
            m_Owner = owner;
            m_MaterialsPath = materialsPath;
            m_Materials = new Dictionary<string, Material>();

            LoadMaterialSet(materialsPath);
        }

        public void Reload()
        {
            // Reads the set's own file again.
            LoadMaterialSet(m_MaterialsPath);
        }

        private void LoadMaterialSet(string materialsPath)
        {
            // Clearing first lets Reload replace the set instead of hitting duplicate-key errors
            // from the earlier load.
            m_Materials.Clear();

            var deserializer = new XmlSerializer(typeof(List<Material>));
            List<Material> materials;
            using (var file = File.OpenText(materialsPath))
            {
                materials = (List<Material>)deserializer.Deserialize(file);
            }

            for (var i = 0; i < materials.Count; ++i)
            {
                // Two materials sharing a Name make Dictionary.Add throw partway through filling
                // the set.
                m_Materials.Add(materials[i].Name, materials[i]);
                materials[i].ColorTexture = m_Owner.GetContentManager().Load<Texture2D>(materials[i].ColorTexturePath);
                materials[i].NormalTexture = m_Owner.GetContentManager().Load<Texture2D>(materials[i].NormalTexturePath);
            }
        }
    }
}
