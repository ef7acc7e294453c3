/*
 * Shows the connected device's properties and a picture of its model in the main region. The
 * constructor subscribes to the connection. While the page is visible, each Device change reruns
 * OnActivate on the UI thread, so a reconnect rebinds the data and reloads the image. OnActivate
 * shows nothing until a device exists and reports itself initialized.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Unity;
using LanvaVo.Device.Parameters;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Prism.Modularity;
using Prism.Regions;

namespace LanvaVo.View
{
	public partial class InfoPage : IViewPage, IModule
	{
		// ReSharper disable InconsistentNaming
		private readonly DeviceConnection _connection;
		private readonly BusyService _busyService;
		private readonly RibbonService _ribbonService;
		private readonly IRegionManager _regionManager;
		private bool _isVisible;

		public string Title => Lang.InfoPage;

		public InfoPage(DeviceConnection connection, RibbonService ribbonService, BusyService busyService, IRegionManager regionManager)
		{
			InitializeComponent();
			_connection = connection;
			_ribbonService = ribbonService;
			_busyService = busyService;
			_regionManager = regionManager;

			_connection.PropertyChanged += ConnectionWatcher;
		}

		public void Initialize()
		{
			_regionManager.RegisterViewWithRegion("main", typeof(InfoPage));
		}

		public void OnActivate()
		{
			// Set before the device check, so a later Device change can still refresh the page
			// when no device was ready on activation.
			_isVisible = true;
			if (_connection.Device != null && _connection.Device.Initialized)
			{
				DataContext = _connection.Device;
				// Raising with a null name tells WPF bindings that every property changed, so all
				// fields refresh.
				_connection.Device.NotifyPropertyChanged(null);
				// The image is picked by brand and model, giving a path of the form
				// /Images/Welders/{brand}/{model}.png.
				var imgPath = $"/Images/Welders/{_connection.Device.DeviceType.DeviceBrand}/{_connection.Device.DeviceType.DeviceModel}.png";
				image.Source = new BitmapImage(new Uri(imgPath, UriKind.Relative));
				_busyService.HideBusyTab();
				((Storyboard)Resources["LoadPageAnim"]).Begin();
			}
		}

		public void OnDeactivate()
		{
			_isVisible = false;
			_busyService.HideBusyTab();
		}

		void ConnectionWatcher(object sender, PropertyChangedEventArgs e)
		{
			if (_isVisible && e.PropertyName.Equals("Device"))
				this.Dispatcher?.BeginInvoke(new Action(OnActivate));
		}
	}
}
