// Stand-in for Unity 4 (Microsoft.Practices.Unity): the container interface the program calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Dependency injection container: registrations by type, resolution by type.
    /// </summary>
    public interface IUnityContainer
    {
        IUnityContainer RegisterType(Type from, Type to, LifetimeManager lifetimeManager);

        IUnityContainer RegisterInstance(Type t, object instance, LifetimeManager lifetimeManager);

        object Resolve(Type t, string name = null);

        IEnumerable<object> ResolveAll(Type t);
    }
}
