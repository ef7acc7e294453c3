using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using LanvaVo.Device.Parameters;
using LanvaVo.Properties;
using LanvaVo.Reports;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using LanvaVo.View;
using Notification.Wpf;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Xceed.Wpf.AvalonDock;

namespace LanvaVo.MVVM
{
    /// <summary>
    /// Prism bootstrapper that builds the shell, registers shared services as single instances in
    /// Unity and lists the device and page modules to load.
    /// </summary>
    public class Bootstrapper : UnityBootstrapper
    {
        /// <summary>
        /// Metoda wywoływana w momencie tworzenia się elementu CoreView (MainWindow) w <c>Bootstrap</c> prism'a
        /// </summary>
        /// <returns></returns>
        protected override DependencyObject CreateShell()
        {
            return Container.TryResolve<MainWindow>();
        }
        /// <summary>
        /// Metoda wywoływana na końcu w <c>Bootstrap</c> prism'a
        /// </summary>
        protected override void InitializeShell()
        {
            // The parser is registered first so it is already available when the services below
            // are resolved.
            RegisterTools();
            this.Container.RegisterInstance(new RemoteFunctions());
            this.Container.RegisterInstance(new AccessControl());
            this.Container.RegisterInstance(new DeviceConnection());
            // These services take controls from the shell created in CreateShell; if the main
            // window is not yet a MainWindow, they receive null controls.
            this.Container.RegisterInstance(new RibbonService(((MainWindow)Application.Current.MainWindow)?.ribbonMenu));
            this.Container.RegisterInstance(new BusyService(((MainWindow)Application.Current.MainWindow)?.BusyTab, ((MainWindow)Application.Current.MainWindow)?.BusyWindow, ((MainWindow)Application.Current.MainWindow)?.BusyCustomWindow));
            this.Container.RegisterInstance(new ChildWindowService(((MainWindow)Application.Current.MainWindow)?.BusyCustomWindow));
            this.Container.RegisterType<ZgrzewyFileTools>(new ContainerControlledLifetimeManager());
            this.Container.RegisterType<IRegistryPropertyService, RegistryPropertyService>(new ContainerControlledLifetimeManager());
            this.Container.RegisterInstance(new PrintService(), new ContainerControlledLifetimeManager());
            this.Container.RegisterInstance<INotificationManager>(new NotificationManager(null));
            this.Container.RegisterInstance(new UsbWatcher());
            this.Container.RegisterInstance<ITraceabilityDataBase>(new TraceabilityDataBase());
            // One shared instance each, made on first use: the programmer pages and UsbProgrammer
            // share the tool list, and MainWindow activates the InfoPage module's own view.
            this.Container.RegisterType<ProgrammerService>(new ContainerControlledLifetimeManager());
            this.Container.RegisterType<InfoPage>(new ContainerControlledLifetimeManager());
            // The shell is set as the application main window only after every service is
            // registered, so its views can resolve them.
            Application.Current.MainWindow = (Window)this.Shell;
            Application.Current.MainWindow?.Show();
        }

        /// <summary>
        /// Registers the date and time parser
        /// </summary>
        private void RegisterTools()
        {
            // date formats
            var dateFormats = new[]
            {
                "yyyy-MM-dd",
                "dd.MM.yyyy",
                "MM/dd/yyyy",
                "M/d/yyyy"
            };

            // date and time formats
            var dateTimeFormats = new[]
            {
                "yyyy-MM-dd HH:mm:ss",
                "dd.MM.yyyy HH:mm:ss",
                "M/d/yyyy h:mm:ss tt"
            };

            // Date-only and date-time patterns are kept as separate lists, for example
            // "2024-01-31" against "2024-01-31 14:05:00".
            var dateTimeParser = new DateTimeParser(dateFormats, dateTimeFormats);

            this.Container.RegisterInstance<IDateTimeParser>(dateTimeParser);
        }

        /// <summary>
        /// Metoda wywoływana w <c>Bootstrap</c> prism'a tworzy listę modułów prism'a
        /// </summary>
        protected override void ConfigureModuleCatalog()
        {
            var values = Enum.GetValues(typeof(DeviceBrand));
            var brandDependencies = new HashSet<string>();
            foreach (var value in values)
            {
                if (Branding.Current.IsKnownDevice((DeviceBrand)value))
                {
                    // A failure for one brand is swallowed so the remaining brands and the pages
                    // still register.
                    try
                    {
                        string deviceName = string.Format("{0}", value);
                        // The module type is found by naming convention, so a brand enum value of
                        // Foo needs a class named LanvaVo.Device.FooModule in a loaded assembly;
                        // otherwise deviceType is null.
                        var deviceType = Type.GetType("LanvaVo.Device.{0}Module".Replace("{0}", deviceName));
                        // A known brand without a module class (e.g. a service device) is left out
                        // of the catalog: the module manager cannot load a module with no type.
                        if (deviceType == null) continue;
                        // DependsOn is read as a static property; a brand module without it
                        // registers with no dependencies.
                        var dependsOn = (Collection<string>)deviceType?.GetProperty("DependsOn")?.GetValue(null, null);

                        var pageModuleInfo = new ModuleInfo()
                        {
                            InitializationMode = InitializationMode.WhenAvailable,
                            ModuleName = deviceName,
                            ModuleType = deviceType?.AssemblyQualifiedName,
                            DependsOn = dependsOn
                        };

                        this.ModuleCatalog.AddModule(pageModuleInfo);
                        if (dependsOn != null) brandDependencies.UnionWith(dependsOn);
                    }
                    catch
                    {
                    }
                }
            }

            // MainPage, like the brand and other page modules, loads as soon as it is
            // available.
            var mainPageModuleInfo = new ModuleInfo()
            {
                InitializationMode = InitializationMode.WhenAvailable,
                ModuleName = "MainPage",
                ModuleType = typeof(MainPage).AssemblyQualifiedName
            };
            base.ModuleCatalog.AddModule(mainPageModuleInfo);

            var infoPageModuleInfo = new ModuleInfo()
            {
                InitializationMode = InitializationMode.WhenAvailable,
                ModuleName = "InfoPage",
                ModuleType = typeof(InfoPage).AssemblyQualifiedName
            };
            base.ModuleCatalog.AddModule(infoPageModuleInfo);

            var parametersPageModuleInfo = new ModuleInfo()
            {
                InitializationMode = InitializationMode.WhenAvailable,
                ModuleName = "ParametersPage",
                ModuleType = typeof(ParametersPage).AssemblyQualifiedName
            };
            base.ModuleCatalog.AddModule(parametersPageModuleInfo);

            var weldsPageModuleInfo = new ModuleInfo()
            {
                InitializationMode = InitializationMode.WhenAvailable,
                ModuleName = "WeldsPage",
                ModuleType = typeof(WeldsPage).AssemblyQualifiedName,
            };
            base.ModuleCatalog.AddModule(weldsPageModuleInfo);

            // Pages named in the DependsOn of a catalogued brand module load at start with it
            // (a module loaded at start cannot depend on one loaded on demand); the others wait
            // for a brand (or the service mode, "EkranyLCD") to ask for them.
            var dependencyPages = new[] { typeof(PomiarCisnieniaPage), typeof(PomiarNapieciaPage), typeof(LoggingPage), typeof(EkranyLCD) };
            foreach (var page in dependencyPages)
            {
                base.ModuleCatalog.AddModule(new ModuleInfo()
                {
                    InitializationMode = brandDependencies.Contains(page.Name) ? InitializationMode.WhenAvailable : InitializationMode.OnDemand,
                    ModuleName = page.Name,
                    ModuleType = page.AssemblyQualifiedName
                });
            }

            // Service and admin pages are loaded by name from MainWindow (LoadServiceModules,
            // LoadAdminModules) once the user's roles allow it.
            var onDemandPages = new[] { typeof(ProgrammerPage), typeof(EkranyPage), typeof(TekstyPage), typeof(BoardWiperPage), typeof(UsersPermissionsPage) };
            foreach (var page in onDemandPages)
            {
                base.ModuleCatalog.AddModule(new ModuleInfo()
                {
                    InitializationMode = InitializationMode.OnDemand,
                    ModuleName = page.Name,
                    ModuleType = page.AssemblyQualifiedName
                });
            }
        }

        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            RegionAdapterMappings mappings = base.ConfigureRegionAdapterMappings();
            if (mappings != null)
            {
                // DockingManager has no built-in region adapter, so this mapping is needed before
                // regions can be placed in AvalonDock.
                mappings.RegisterMapping(typeof(DockingManager), ServiceLocator.Current.GetInstance<DockingManagerRegionAdapter>());
            }
            return mappings;
        }
    }
}
