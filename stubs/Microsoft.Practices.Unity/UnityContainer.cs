// Stand-in for Unity 4 (Microsoft.Practices.Unity): container handing the work on to Unity 5 (namespace Unity).
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Unity 4 container over a Unity 5 container. It registers itself as
    /// <see cref="IUnityContainer"/>, so classes can take the container in their constructor.
    /// </summary>
    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer _inner = new global::Unity.UnityContainer();

        public UnityContainer()
        {
            _inner.RegisterInstance(typeof(IUnityContainer), null, this, new global::Unity.Lifetime.ExternallyControlledLifetimeManager());
        }

        public IUnityContainer RegisterType(Type from, Type to, LifetimeManager lifetimeManager)
        {
            _inner.RegisterType(from, to, null, (global::Unity.Lifetime.ITypeLifetimeManager)lifetimeManager.CreateLifetime());
            return this;
        }

        public IUnityContainer RegisterInstance(Type t, object instance, LifetimeManager lifetimeManager)
        {
            _inner.RegisterInstance(t, null, instance, (global::Unity.Lifetime.IInstanceLifetimeManager)lifetimeManager.CreateLifetime());
            return this;
        }

        public object Resolve(Type t, string name = null)
        {
            return _inner.Resolve(t, name);
        }

        public IEnumerable<object> ResolveAll(Type t)
        {
            return global::Unity.UnityContainerExtensions.ResolveAll(_inner, t);
        }
    }
}
