using Microsoft.Xna.Framework;

namespace LudumDare
{
    /// <summary>
    /// One part of a scene as SceneLoader reads it, handed to the constructor of the part's class.
    /// </summary>
    public class PartSettings
    {
        public string Name;
        public Vector3 Position;
        public Quaternion Orientation;
        public Vector3 Scale;
        public Vector3[] Vertices;
        public int[] Indices;

        public PartSettings(string name)
        {
            Parse(name);
        }

        /// <summary>
        /// The kind is the text before the first '.', so numbered copies such as "RedProtein.001"
        /// make the same class.
        /// </summary>
        public void Parse(string name)
        {
            int dot = name.IndexOf('.');
            Name = dot < 0 ? name : name.Substring(0, dot);
        }
    }
}
