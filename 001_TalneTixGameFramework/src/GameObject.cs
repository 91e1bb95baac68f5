using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Acts as a component container that inherits components of all
    /// GameObject ancestors.
    /// </summary>
    /// <remarks>
    /// It attempts to provide some basic control over
    /// exclusive use of a component type: only the first of a type will be updated
    /// and drawn. This is partly for convenience and partly to avoid penalties
    /// on visual elements that can only be selectively hidden.
    /// </remarks>
    public class GameObject : IDisposable
    {
        #region Public Properties

        /// <summary>
        /// Inherited: an object with no Game of its own returns its nearest ancestor's. The root
        /// must have Game set.
        /// </summary>
        public virtual GameBase Game
        {
            get
            {
                if (m_Game == null && Parent != null)
                {
                    return Parent.Game;
                }
                return m_Game;
            }
            set
            {
                m_Game = value;
            }
        }
        #endregion

        #region Public Fields

        public string Name;
        public IList<GameObject> Children;
        public IList<FrameworkComponent> Components;

        #endregion

        #region Private Fields

        private GameBase m_Game;
        /// <summary>
        /// Public, but set it through Add and Remove so that Parent and the parent's Children stay
        /// in step.
        /// </summary>
        public GameObject Parent;

        #endregion

        #region Constructors
        public GameObject()
        {
            Name = "";
            Parent = null;
            Children = new List<GameObject>();
            Components = new List<FrameworkComponent>();
        }
        /// <summary>
        /// Initializes the GameObject with a name and no parent.
        /// </summary>
        /// <param name="name">The name of the GameObject.</param>
        public GameObject(string name) : this()
        {
            Name = name;
        }
        /// <summary>
        /// Initializes the GameObject with the parent override.
        /// </summary>
        /// <param name="name">The name of the GameObject.</param>
        /// <param name="parent">The parent of the GameObject which will share properties.</param>
        public GameObject(string name, GameObject parent) : this()
        {
            Name = name;
            // parent must not be null. Add links both directions.
            parent.Add(this);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a child game object to this game object.
        /// </summary>
        /// <param name="gameObject">The game object.</param>
        public void Add(GameObject gameObject)
        {
            // A previous parent's Children list is not touched, so detach the object first when
            // moving it.
            Children.Add(gameObject);
            gameObject.Parent = this;
        }
        /// <summary>
        /// Adds a component to this game object.
        /// </summary>
        /// <param name="component">The component.</param>
        public void AddComponent(FrameworkComponent component)
        {
            Components.Add(component);
            component.Owner = this;
        }
        /// <summary>
        /// Frees any resources held in this hierarchy.
        /// </summary>
        public virtual void Dispose()
        {
            // Non-disposable components are removed too. Afterwards the lists are null, so a
            // second Dispose does nothing, and Find and GetTransform return early.
            while (Components != null && Components.Count > 0)
            {
                IDisposable component = Components[0] as IDisposable;
                if (component != null)
                {
                    component.Dispose();
                }
                Components.RemoveAt(0);
            }
            while (Children != null && Children.Count > 0)
            {
                // Children dispose recursively, depth first, before this object clears its own
                // fields.
                Children[0].Dispose();
                Children.RemoveAt(0);
            }

            // help the garbage collector as much as possible
            Children = null;
            Components = null;
            Game = null;
            Name = null;
            Parent = null;
        }

        /// <summary>
        /// Tries to find a component of the specified type from among this game object's
        /// components, if any.
        /// </summary>
        /// <typeparam name="T">The type of the component to seek.</typeparam>
        /// <returns>The matching component, or null if no match was found.</returns>
        public T Find<T>() where T : FrameworkComponent
        {
            if (Components == null) { return null; }

            // This approach takes advantage of the inheritance hierarchy properties
            // as an alternative to running through a list of component types and their
            // sibling subclasses/superclasses when visiting the visibility condition
            // component of renderable components (sprites, models, etc.).

            int count = Components.Count;
            // Asking for RenderableComponent matches the first component of any listed renderable
            // type. Any other T matches only the exact type, never a subclass.
            bool isRenderable = typeof(T) == typeof(RenderableComponent);

            for (int i = 0; i < count; i++)
            {
                FrameworkComponent component = Components[i];
                if (isRenderable && component.IsRenderableType)
                {
                    return (T)component;
                }
                if (component.GetType() == typeof(T))
                {
                    return (T)component;
                }
            }
            return null;
        }

        public ContentManager GetContentManager()
        {
            // Throws NullReferenceException if neither this object nor any ancestor has a
            // ContentManagerComponent.
            return Nearest<ContentManagerComponent>().ContentManager;
        }

        /// <summary>
        /// Result is pre * entity * post. With XNA's row vectors the pre transform applies first.
        /// Example: pre scale 2, entity translation (0,5,0), no post: point (1,0,0) maps to
        /// (2,5,0). With several components of one type, the last one wins.
        /// </summary>
        public void GetTransform(out Matrix transform)
        {
            transform = GeometryUtilities.IdentityMatrix;
            if (Components == null) { return; }

            PreTransformComponent preTransformComponent = null;
            PostTransformComponent postTransformComponent = null;
            EntityComponent entityComponent = null;

            for (int i = 0; i < Components.Count; i++)
            {
                FrameworkComponent component = Components[i];
                if (component.GetType() == typeof(PreTransformComponent))
                {
                    preTransformComponent = (PreTransformComponent)component;
                }
                else if (component.GetType() == typeof(PostTransformComponent))
                {
                    postTransformComponent = (PostTransformComponent)component;
                }
                else if (component.GetType() == typeof(EntityComponent))
                {
                    entityComponent = (EntityComponent)component;
                }
            }

            if (preTransformComponent != null)
            {
                transform = preTransformComponent.World;
            }
            if (entityComponent != null)
            {
                // The EntityComponent's Entity must be set by now.
                Matrix physicsMatrix = entityComponent.Entity.WorldTransform;
                Matrix.Multiply(ref transform, ref physicsMatrix, out transform);
            }
            if (postTransformComponent != null)
            {
                Matrix.Multiply(ref transform, ref postTransformComponent.World, out transform);
            }
        }

        /// <summary>
        /// Does a depth-first recursive search upward from this game object
        /// for the nearest component of the requested type.
        /// </summary>
        /// <typeparam name="T">The type of the component to seek in some ancestor.</typeparam>
        /// <returns>The nearest component of the requested type.</returns>
        /// <remarks>This method does <b>not</b> return sibling components, only ancestor components.</remarks>
        public T Nearest<T>() where T : FrameworkComponent
        {
            // This object's own components are searched first, then each ancestor in turn. The
            // nearest match wins.
            T foundComponent = Find<T>();
            if (foundComponent != null)
            {
                return foundComponent;
            }
            if (Parent != null)
            {
                return Parent.Nearest<T>();
            }
            return null;
        }

        /// <summary>
        /// Removes the specified child game object.
        /// </summary>
        /// <param name="gameObject">The game object.</param>
        public void Remove(GameObject gameObject)
        {
            Children.Remove(gameObject);
            // Parent is cleared even if gameObject was not in Children.
            gameObject.Parent = null;
        }

        /// <summary>
        /// Removes this game object from its parent.
        /// </summary>
        public void Remove()
        {
            // Parent must not be null, so calling this on a root throws.
            Parent.Remove(this);
            Parent = null;
        }

        public void ShowHierarchyDebugOutput()
        {
            ShowHierarchyDebugOutput(0);
        }

        public void ShowHierarchyDebugOutput(int depth)
        {
            for (int i = 0; i < depth; i++)
            {
                Console.Write("  ");
            }
            Console.WriteLine(Name);
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].ShowHierarchyDebugOutput(depth + 1);
            }
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Finds all game objects of a specified component type from some initial game object.
        /// </summary>
        /// <typeparam name="T">The type of component to find.</typeparam>
        /// <param name="results">A list object to organize the results.</param>
        /// <param name="gameObject">The game object to start the search from.</param>
        /// <param name="inclusionTest">
        /// An optional delegate that takes any framework component as an argument. If assigned, it will
        /// indicate, for each candidate component of the desired type, whether it should be counted as
        /// a match.
        /// </param>
        public static void FindAll<T>(IList<GameObject> results, GameObject gameObject, Func<FrameworkComponent, bool> inclusionTest) where T : FrameworkComponent
        {
            // Each object is added at most once. Only its first component assignable to T is
            // tested.
            bool searchChildren = true;

            IList<FrameworkComponent> components = gameObject.Components;
            for (int n = components.Count, i = 0; i < n; i++)
            {
                FrameworkComponent component = components[i];
                if (FrameworkComponent.IsAssignable(component, typeof(T)))
                {
                    if (inclusionTest == null || inclusionTest(component))
                    {
                        results.Add(gameObject);
                        break;
                    }
                    else
                    {
                        // A matching component that fails the test prunes this object's whole
                        // subtree.
                        searchChildren = false;
                        break;
                    }
                }
            }

            // Descends both after a match and when no component of T is present. It stops only
            // where a component of T fails the test.
            if (searchChildren)
            {
                for (int n = gameObject.Children.Count, i = 0; i < n; i++)
                {
                    FindAll<T>(results, gameObject.Children[i], inclusionTest);
                }
            }
        }
        #endregion
    }
}
