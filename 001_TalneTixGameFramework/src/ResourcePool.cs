/*
 * Keeps returned objects on a stack and hands them out again before making new ones, using either
 * a supplied factory or T's public parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TalneTix.GameFramework
{
    public class ResourcePool<T> : IDisposable where T : class
    {
        private const int INITIAL_CAPACITY = 4;
        private System.Func<T> m_InitializeDelegate;
        private Stack<T> m_Resources;

        public ResourcePool()
        {
            m_Resources = new Stack<T>(INITIAL_CAPACITY);
            m_InitializeDelegate = DefaultInitializer;
        }

        public ResourcePool(Func<T> initializeDelegate)
        {
            m_Resources = new Stack<T>(INITIAL_CAPACITY);
            m_InitializeDelegate = initializeDelegate;
        }

        /// <summary>
        /// Disposes only the objects currently held by the pool; objects that were taken and never
        /// given back are not touched.
        /// </summary>
        public void Dispose()
        {
            while (m_Resources.Count > 0)
            {
                var disposable = m_Resources.Pop() as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }

        /// <summary>
        /// There is no duplicate check, so giving the same object back twice lets two later takers
        /// share it.
        /// </summary>
        public void GiveBack(T resource)
        {
            m_Resources.Push(resource);
        }

        public T Take()
        {
            if (m_Resources.Count > 0)
                return m_Resources.Pop();

            else
                return m_InitializeDelegate();
        }

        private T DefaultInitializer()
        {
            Type type = typeof(T);
            // If T has no public parameterless constructor, ci is null and Invoke throws.
            ConstructorInfo ci = type.GetConstructor(new Type[] { });
            return (T)ci.Invoke(null);
        }
    }
}
