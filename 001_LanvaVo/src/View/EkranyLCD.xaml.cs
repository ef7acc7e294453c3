using System.Windows;
using System.Windows.Controls;
using LCDImage;
using LanvaVo.MVVM;
using LanvaVo.Resources;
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
        private readonly LCDSource _lcd;

        public string Title => Lang.LCDScreens;

        public EkranyLCD(IRegionManager regionManager)
        {
            InitializeComponent();
            _regionManager = regionManager;

            // Each render makes a new Source bitmap, so the image is pointed at it every time.
            _lcd = new LCDSource();
            _lcd.Rendering += lcd => lcdImage.Source = lcd.Source;
            _lcd.Create(new Size(128, 128));
        }

        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion("main", typeof(EkranyLCD));
        }

        public void OnActivate()
        {
        }

        public void OnDeactivate()
        {
        }
    }
}
