// Stand-in for Unity 4 (Microsoft.Practices.Unity): lifetime managers, handed on to Unity 5's.
namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Says how long the container keeps what it builds for a registration.
    /// </summary>
    public abstract class LifetimeManager
    {
        internal abstract global::Unity.Lifetime.LifetimeManager CreateLifetime();
    }

    /// <summary>
    /// One instance per container: built on the first resolve and returned from then on.
    /// </summary>
    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        internal override global::Unity.Lifetime.LifetimeManager CreateLifetime()
        {
            return new global::Unity.Lifetime.ContainerControlledLifetimeManager();
        }
    }
}
