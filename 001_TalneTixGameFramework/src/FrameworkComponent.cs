/*
 * The base for components owned by a GameObject. A static registry gives each component type a
 * small integer index in the order types are first requested. Instances cache that index in
 * TypeIndex so type-keyed lists can be indexed by it. IsAssignable decides whether a component
 * counts as a given type, and treats a fixed set of classes as renderable.
 */
using System.Collections.Generic;

namespace TalneTix.GameFramework
{
    public abstract class FrameworkComponent
    {
        #region Static Methods
        /// <summary>
        /// Shared by all types and never cleared, so an index stays the same for the life of the
        /// process. Example: the first type requested gets 0 and the next new type gets 1.
        /// </summary>
        private static List<System.Type> m_TypeIndices = new List<System.Type>();
        public static int GetTypeIndex(System.Type type)
        {
            // A linear search, so each lookup costs time in proportion to the number of registered
            // types.
            int index = m_TypeIndices.IndexOf(type);
            if (index == -1)
            {
                m_TypeIndices.Add(type);
                index = m_TypeIndices.Count - 1;
            }

            return index;
        }

        public static bool IsAssignable(FrameworkComponent component, System.Type type)
        {
            System.Type cType = component.GetType();

            // most efficient test first
            if (cType == type) { return true; }

            // Beyond an exact type match, only RenderableComponent accepts other classes, and only
            // those in this fixed list. A new renderable class has to appear here to be treated as
            // one.
            if (type == typeof(RenderableComponent))
            {
                if (cType == typeof(InstancedModelComponent) ||
                    cType == typeof(ModelComponent) ||
                    cType == typeof(SkinnedModelComponent) ||
                    cType == typeof(SpriteComponent) ||
                    cType == typeof(TextComponent) ||
                    cType == typeof(SkyCubeComponent) ||
                    cType == typeof(ParticleRenderingComponent) ||
                    cType == typeof(AmbientLightComponent) ||
                    cType == typeof(DirectionalLightComponent) ||
                    cType == typeof(PointLightComponent)
                )
                {
                    return true;
                }
                return false;
            }

			return false;
        }
        #endregion

        #region Public Properties
        public int TypeIndex
        {
            get
            {
                // -1 means not yet computed; the index is looked up on first use and reused
                // afterward.
                if (m_CachedTypeIndex == -1)
                {
                    m_CachedTypeIndex = GetTypeIndex(GetType());
                }
                return m_CachedTypeIndex;
            }
        }
        #endregion

        #region Public Fields

        public GameObject Owner;
        #endregion

        #region Private Fields
        private bool m_IsRenderable = false;
        private bool m_IsRenderableSet = false;
        private int m_CachedTypeIndex = -1;
        #endregion

        #region Constructor
        protected FrameworkComponent() { }
        #endregion

        #region Public Properties
        
        public bool IsRenderableType {
            get {
                // A separate flag is needed because false is a valid cached answer.
                if (!m_IsRenderableSet)
                {
                    m_IsRenderable = IsAssignable(this, typeof(RenderableComponent));
                    m_IsRenderableSet = true;
                }
                return m_IsRenderable;
            }
        }
        #endregion
    }
}
