// Stand-in for Prism 6 (Prism.Modularity): loads the catalog's modules, each after the modules it depends on.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ServiceLocation;

namespace Prism.Modularity
{
    public interface IModuleManager
    {
        /// <summary>Loads the modules of the catalog that are loaded at start.</summary>
        void Run();

        /// <summary>Loads the named module and, first, the modules it depends on.</summary>
        void LoadModule(string moduleName);
    }

    /// <summary>
    /// Builds each module's type through the service locator and calls <see cref="IModule.Initialize"/>
    /// once per module.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog _moduleCatalog;

        public ModuleManager(IModuleCatalog moduleCatalog)
        {
            _moduleCatalog = moduleCatalog;
        }

        public void Run()
        {
            foreach (var module in _moduleCatalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable).ToList())
            {
                Load(module);
            }
        }

        public void LoadModule(string moduleName)
        {
            Load(FindModule(moduleName));
        }

        private ModuleInfo FindModule(string moduleName)
        {
            return _moduleCatalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName) ?? throw new InvalidOperationException($"Module '{moduleName}' is not in the module catalog.");
        }

        private void Load(ModuleInfo module)
        {
            // Every module needed is looked up before any is initialised, so a missing dependency
            // leaves all of them unloaded.
            var ordered = new List<ModuleInfo>();
            AddWithDependencies(module, ordered);
            foreach (var item in ordered)
            {
                var instance = (IModule)ServiceLocator.Current.GetInstance(Type.GetType(item.ModuleType, true));
                instance.Initialize();
                item.IsInitialized = true;
            }
        }

        private void AddWithDependencies(ModuleInfo module, List<ModuleInfo> ordered)
        {
            if (module.IsInitialized || ordered.Contains(module)) return;
            foreach (var dependency in module.DependsOn ?? Enumerable.Empty<string>())
            {
                AddWithDependencies(FindModule(dependency), ordered);
            }
            ordered.Add(module);
        }
    }
}
