using System;
using System.Collections.Generic;
using System.Linq;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Keeps lists of components by type arranged in top-down draw order as observed
    /// through the scene graph.
    /// </summary>
    public class Locator
    {
        #region Private Fields

        /// <summary>
        /// Indexed by FrameworkComponent.GetTypeIndex, which is shared process-wide.
        /// </summary>
        private List<List<FrameworkComponent>> m_ComponentLists;
        /// <summary>
        /// Per type index, the depth at and below which components of that type are skipped.
        /// int.MaxValue means no exclusion.
        /// </summary>
        private List<int> m_ExclusionDepths;
        private List<Func<FrameworkComponent, bool>> m_InclusionTests;
        private int m_RenderableTypeIndex;
        private GameObject m_RootObject;

        #endregion

        #region Constructors
        public Locator(GameObject rootObject)
        {
            m_RootObject = rootObject;

            m_ComponentLists = new List<List<FrameworkComponent>>();

            // All renderable types share this single test and exclusion slot, whatever their own
            // type index.
            m_RenderableTypeIndex = FrameworkComponent.GetTypeIndex(typeof(RenderableComponent));

            m_InclusionTests = new List<Func<FrameworkComponent, bool>>();
            m_ExclusionDepths = new List<int>();

            // configure inclusion tests
            Type[] types =
            {
                typeof(RenderableComponent),
                typeof(UpdateableComponent),
                typeof(InputHandlerComponent)
            };
            Func<FrameworkComponent, bool>[] tests =
            {
                RenderableComponent.IsVisible,
                UpdateableComponent.UpdateableIsActive,
                InputHandlerComponent.HandlerIsActive
            };

            for (int i = 0; i < types.Length; i++)
            {
                int componentType = FrameworkComponent.GetTypeIndex(types[i]);

                // Pads with nulls so the index is valid. A null entry means the type has no
                // inclusion test.
                while (componentType > m_InclusionTests.Count - 1)
                {
                    m_InclusionTests.Add(null);
                }
                while (componentType > m_ExclusionDepths.Count - 1)
                {
                    // depth may exceed 255, so use int type instead of byte
                    m_ExclusionDepths.Add(int.MaxValue);
                }

                m_InclusionTests[componentType] = tests[i];
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Retrieves a list of components of the requested type.
        /// </summary>
        /// <param name="type">The type of component to retrieve.</param>
        /// <returns>A list of components.</returns>
        /// <remarks>
        /// If no components of the requested type exist, creates and returns an empty list.
        /// </remarks>
        public List<FrameworkComponent> GetComponents(Type type)
        {
            int index = FrameworkComponent.GetTypeIndex(type);
            // Returns the live list. Update clears and refills it, so references stay valid but
            // the contents change every frame.
            while (index > m_ComponentLists.Count - 1)
            {
                m_ComponentLists.Add(new List<FrameworkComponent>());
            }

            return m_ComponentLists[index];
        }

        /// <summary>
        /// Builds or recalculates the lists of updatable and renderable components, if necessary.
        /// </summary>
        /// <remarks>
        /// The process of updating the locator is currently critical
        /// to assure changes in component activity are accounted for
        /// before updating and drawing. However, this method only updates
        /// the component lists, not the components themselves.
        /// </remarks>
        public void Update()
        {
            // regardless of implementation, clear the lists
            for (int i = 0; i < m_ComponentLists.Count; i++)
            {
                // Cleared, not reallocated, so lists handed out by GetComponents stay the same
                // objects.
                m_ComponentLists[i].Clear();
            }
            for (int i = 0; i < m_ExclusionDepths.Count; i++)
            {
                // depth may exceed 255, so use int type instead of byte
                m_ExclusionDepths[i] = int.MaxValue;
            }

            FindComponents(m_RootObject, 0);
        }

        /// <summary>
        /// Recursive component finder.
        /// </summary>
        /// <param name="gameObject">Game object to check for components.</param>
        /// <param name="depth">The recursion level in the echelon.</param>
        private void FindComponents(GameObject gameObject, int depth)
        {
            // visit components and lots them by type in their lists
            IList<FrameworkComponent> components = gameObject.Components;
            for (int n = components.Count, i = 0; i < n; i++)
            {
                FrameworkComponent component = components[i];

                int typeIndex = component.TypeIndex;
                while (m_ComponentLists.Count - 1 < typeIndex)
                {
                    m_ComponentLists.Add(new List<FrameworkComponent>());
                }

                // Renderables have a special check against optional visibility condition
                if (component.IsRenderableType)
                {
                    // renderable was already excluded by a parent, don't bother checking
                    if (depth >= m_ExclusionDepths[m_RenderableTypeIndex]) { continue; }
                    
                    if (!m_InclusionTests[m_RenderableTypeIndex](component))
                    {
                        // assuming that all renderables will have an ancestor to toggle their visibility,
                        // if the test fails once, it will almost certainly always fail at this depth
                        // and all its children will fail. So, turn off this type of component for
                        // all children until exiting and re-entering this depth.
                        m_ExclusionDepths[m_RenderableTypeIndex] = depth + 1;
                        // Only this renderable is left out. The object's other components are
                        // still processed.
                        continue;
                    }
                }
                else if (typeIndex < m_InclusionTests.Count && m_InclusionTests[typeIndex] != null)
                {
                    // updatable was excluded by a parent, don't bother checking
                    if (depth >= m_ExclusionDepths[typeIndex]) { continue; }

                    if (!m_InclusionTests[typeIndex](component))
                    {
                        // (see main comment above)
                        m_ExclusionDepths[typeIndex] = depth + 1;
                        continue;
                    }
                }

                // Depth-first pre-order, so parents come before children, giving top-down draw
                // order.
                m_ComponentLists[typeIndex].Add(component);
            }

            // visit children
            IList<GameObject> children = gameObject.Children;
            for (int n = children.Count, i = 0; i < n; i++)
            {
                FindComponents(children[i], depth + 1);
            }

            // re-enable any component types this level blocked off
            for (int n = m_ExclusionDepths.Count, i = 0; i < n; i++)
            {
                // Only marks set at this depth are cleared. A mark from an ancestor has a smaller
                // value and survives until that ancestor exits.
                if (m_ExclusionDepths[i] == depth + 1)
                {
                    m_ExclusionDepths[i] = int.MaxValue;
                }
            }
        }
        #endregion
    }
}
