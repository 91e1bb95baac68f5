/*
 * A game object that hosts a single component of type T. The component is either built with T's
 * parameterless constructor or passed in, and is always attached through AddComponent so its Owner
 * points back at this wrapper. Constructors that take no title name the object after T.
 */
using System;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// A simple game object designed solely to host a single
    /// framework component.
    /// </summary>  
    /// <typeparam name="T">The type of component to host.</typeparam>
    public class ComponentWrapper<T> : GameObject where T : FrameworkComponent, new()
    {
        public T Component;

        public ComponentWrapper(string title, GameObject parent) : base(title, parent)
        {
            Component = new T();
            AddComponent(Component);
        }

        /// <summary>
        /// Example: with T as TextComponent the name becomes
        /// "ComponentWrapper&lt;TextComponent&gt;". The base constructor then adds this object to
        /// parent's children.
        /// </summary>
        public ComponentWrapper(GameObject parent) : base(String.Concat("ComponentWrapper<",  typeof(T).Name, ">"), parent)
        {
            Component = new T();
            AddComponent(Component);
        }
        
        public ComponentWrapper() : base(String.Concat("ComponentWrapper<",  typeof(T).Name, ">"))
        {
            Component = new T();
            AddComponent(Component);
        }

        /// <summary>
        /// Wraps an existing component, so T's parameterless constructor is not called here.
        /// </summary>
        public ComponentWrapper(GameObject parent, T wrappedComponent) : base(String.Concat("ComponentWrapper<",  typeof(T).Name, ">"), parent)
        {
            Component = wrappedComponent;
            AddComponent(Component);
        }
    }
}
