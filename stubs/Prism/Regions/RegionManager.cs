// Stand-in for Prism 6 (Prism.Regions): the region manager and the attached RegionName used from XAML.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Practices.ServiceLocation;

namespace Prism.Regions
{
    public interface IRegionCollection
    {
        /// <summary>The region of that name; throws <see cref="KeyNotFoundException"/> if there is none.</summary>
        IRegion this[string regionName] { get; }

        bool ContainsRegionWithName(string regionName);

        void Add(IRegion region);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>
        /// Shows a view of <paramref name="viewType"/>, built by the service locator, in the named region,
        /// now if the region exists or else when it is created.
        /// </summary>
        IRegionManager RegisterViewWithRegion(string regionName, System.Type viewType);

        /// <summary>Activates the view of the region whose type is named <paramref name="source"/>.</summary>
        void RequestNavigate(string regionName, string source);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        // Targets whose region waits for a region manager up their tree.
        private static readonly List<DependencyObject> PendingTargets = new List<DependencyObject>();

        private readonly List<KeyValuePair<string, System.Type>> _registeredViews = new List<KeyValuePair<string, System.Type>>();

        public RegionManager()
        {
            Regions = new RegionCollection(this);
        }

        public IRegionCollection Regions { get; }

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        /// <summary>
        /// Creates the regions of the targets that now find a region manager up their logical tree.
        /// </summary>
        public static void UpdateRegions()
        {
            foreach (var target in PendingTargets.ToList())
            {
                var manager = FindRegionManager(target);
                if (manager == null) continue;
                PendingTargets.Remove(target);
                var adapter = ServiceLocator.Current.GetInstance<RegionAdapterMappings>().GetMapping(target.GetType());
                manager.Regions.Add(adapter.Initialize(target, GetRegionName(target)));
            }
        }

        private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            PendingTargets.Add(target);
            if (FindRegionManager(target) != null) UpdateRegions();
        }

        private static IRegionManager FindRegionManager(DependencyObject target)
        {
            for (var element = target; element != null; element = LogicalTreeHelper.GetParent(element))
            {
                var manager = GetRegionManager(element);
                if (manager != null) return manager;
            }
            return null;
        }

        public IRegionManager RegisterViewWithRegion(string regionName, System.Type viewType)
        {
            var registration = new KeyValuePair<string, System.Type>(regionName, viewType);
            if (!_registeredViews.Contains(registration)) _registeredViews.Add(registration);
            if (Regions.ContainsRegionWithName(regionName)) AddView(Regions[regionName], viewType);
            return this;
        }

        public void RequestNavigate(string regionName, string source)
        {
            if (!Regions.ContainsRegionWithName(regionName)) return;
            var region = Regions[regionName];
            var view = region.Views.FirstOrDefault(v => v.GetType().Name == source);
            if (view != null) region.Activate(view);
        }

        private static void AddView(IRegion region, System.Type viewType)
        {
            region.Add(ServiceLocator.Current.GetInstance(viewType));
        }

        private void OnRegionAdded(IRegion region)
        {
            foreach (var registration in _registeredViews.Where(r => r.Key == region.Name).ToList())
            {
                AddView(region, registration.Value);
            }
        }

        private class RegionCollection : List<IRegion>, IRegionCollection
        {
            private readonly RegionManager _manager;

            public RegionCollection(RegionManager manager)
            {
                _manager = manager;
            }

            public IRegion this[string regionName] =>
                this.FirstOrDefault(r => r.Name == regionName) ?? throw new KeyNotFoundException($"The region manager does not contain the region '{regionName}'.");

            public bool ContainsRegionWithName(string regionName) => this.Any(r => r.Name == regionName);

            public new void Add(IRegion region)
            {
                base.Add(region);
                _manager.OnRegionAdded(region);
            }
        }
    }
}
