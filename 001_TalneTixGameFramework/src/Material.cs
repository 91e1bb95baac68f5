/*
 * Holds the rendering settings of one surface and gives each new instance a sequential Index from
 * a static registry. The texture objects are excluded from XML serialization, so only their
 * content paths are saved and loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
    public class Material
    {
        public Material()
        {
            Index = GetMaterialIndex(this);
        }

        private static List<Material> m_MaterialIndices = new List<Material>();

        private static int GetMaterialIndex(Material material)
        {
            // Material overrides no Equals, so IndexOf compares references and never finds a fresh
            // instance. The instance is appended and gets the next index: 0 for the first, then 1.
            int retValue = m_MaterialIndices.IndexOf(material);

            if (retValue == -1)
            {
                m_MaterialIndices.Add(material);
                retValue = m_MaterialIndices.Count - 1;
            }

            return retValue;
        }

        [XmlIgnore]
        public Texture2D ColorTexture = null;
        public string ColorTexturePath = "GameFrameworkContent/Textures/Blank";
        public bool DoubleSided = false;
        /// <summary>
        /// This field is public and serialized, so XmlSerializer overwrites the index from the
        /// constructor with the stored value when loading.
        /// </summary>
        public int Index;
        public string Name = "NewMaterial";
        [XmlIgnore]
        public Texture2D NormalTexture = null;
        public string NormalTexturePath = "GameFrameworkContent/Textures/Blank_NRM";
        public float Reflectivity = 0;
        public float SpecularPower = 10;
        public float SpecularAmount = 0.5f;
        public Vector4 Tint = Color.White.ToVector4();
    };
}
