// Stand-in for Microsoft.Practices.ServiceLocation: hands on to CommonServiceLocator 2.0.5.
using CommonServiceLocator;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Holds the provider of the program-wide service locator.
    /// </summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// The service locator the provider set with <see cref="SetLocatorProvider"/> gives.
        /// </summary>
        public static IServiceLocator Current => CommonServiceLocator.ServiceLocator.Current;

        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(newProvider);
        }
    }
}
