// Stand-in for Unity 4 (Microsoft.Practices.Unity): the service locator answering from a Unity container (CommonServiceLocator 2.0.5).
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Microsoft.Practices.Unity
{
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocator(IUnityContainer container)
        {
            // Unlike Unity's UnityServiceLocator, this stub does not register itself in the
            // container as IServiceLocator.
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _container.ResolveAll(serviceType);
        }
    }
}
