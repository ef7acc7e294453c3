// Stand-in for Prism 6 (Prism.Modularity): the description of a module in the catalog.
using System.Collections.ObjectModel;

namespace Prism.Modularity
{
    /// <summary>
    /// When the module manager loads a module.
    /// </summary>
    public enum InitializationMode
    {
        /// <summary>Loaded by <see cref="IModuleManager.Run"/>, as soon as the modules are available.</summary>
        WhenAvailable,
        /// <summary>Loaded only when asked for by name with <see cref="IModuleManager.LoadModule"/>.</summary>
        OnDemand
    }

    public class ModuleInfo
    {
        public string ModuleName { get; set; }

        /// <summary>Assembly qualified name of the module's type.</summary>
        public string ModuleType { get; set; }

        /// <summary>Names of the modules loaded before this one; null means none.</summary>
        public Collection<string> DependsOn { get; set; }

        public InitializationMode InitializationMode { get; set; }

        internal bool IsInitialized { get; set; }
    }
}
