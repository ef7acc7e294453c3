using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LCDImage;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;

namespace LanvaVo.View
{
    /// <summary>
    /// Page showing the device's 128x128 LCD screen drawn by LCDSource.
    /// </summary>
    public partial class EkranyLCD : UserControl, IViewPage, IModule
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _aggregator;
        private readonly LCDSource _lcd;

        public string Title => Lang.LCDScreens;

        public EkranyLCD(IRegionManager regionManager, IEventAggregator aggregator)
        {
            InitializeComponent();
            _regionManager = regionManager;
            _aggregator = aggregator;

            // Each render makes a new Source bitmap, so the image is pointed at it every time.
            _lcd = new LCDSource();
            _lcd.Rendering += lcd => lcdImage.Source = lcd.Source;
            _lcd.Create(new Size(128, 128));
        }

        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion("main", typeof(EkranyLCD));
            _aggregator.GetEvent<AccessControlEvent>().Subscribe(AccessControlChange, true);
        }

        public void OnActivate()
        {
        }

        public void OnDeactivate()
        {
        }

        private void AccessControlChange(AccessControl ac)
        {
            // The page has no vendor role of its own: it follows service mode (the Service role or
            // the vendor role Service Mode), under which MainWindow loads it. This module instance
            // is not the view (the region builds its own), so the view is looked up in the region
            // and added or removed so that it matches.
            var visible = ac.ServiceMode;
            var page = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType().Name == "EkranyLCD");
            if (visible && page == null)
                _regionManager.RegisterViewWithRegion("main", typeof(EkranyLCD));
            if (!visible && page != null)
                _regionManager.Regions["main"].Remove(page);
        }
    }
}
