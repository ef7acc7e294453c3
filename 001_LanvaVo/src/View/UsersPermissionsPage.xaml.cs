using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Annotations;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.Practices.Unity;

namespace LanvaVo.View
{
	public partial class UsersPermissionsPage : UserControl, IModule, IViewPage, INotifyPropertyChanged
	{
		#region Properties

		/// <inheritdoc />
		public string Title { get; } = Lang.UsersPermissions;

		/// <summary>
		/// Replaced as a whole by LoadData rather than edited in place, so bindings see the swap
		/// through PropertyChanged; the equality check skips notifying when the same collection is
		/// set again.
		/// </summary>
		public ObservableCollection<UserData> UsersData
		{
			get => _usersData;
			private set
			{
				if (Equals(_usersData, value))
				{
					return;
				}

				_usersData = value;
				OnPropertyChanged();
			}
		}

		public List<string> Roles
		{
			get => _roles;
			private set
			{
				if (Equals(_roles, value))
				{
					return;
				}

				_roles = value;
				OnPropertyChanged();
			}
		}

		#endregion

		private readonly IRegionManager _regionManager;
		private readonly IEventAggregator _eventAggregator;
		private readonly AccessControl _accessControl;
		private readonly ChildWindowService _childWindowService;
		private readonly BusyService _busyService;
		private bool _isBussy;

		private bool _isActive;
		private readonly RibbonService _ribbonService;

		private ObservableCollection<UserData> _usersData;
		private List<string> _roles;


		/// <summary>
		/// Registers itself in the container so later resolutions of this page return this instance
		/// rather than a new one.
		/// </summary>
		public UsersPermissionsPage(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, ChildWindowService childWindowService, BusyService busyService, RibbonService ribbonService)
		{
			_regionManager = regionManager;
			_eventAggregator = eventAggregator;
			_accessControl = container.Resolve<AccessControl>();
			_childWindowService = childWindowService;
			_busyService = busyService;
			_ribbonService = ribbonService;
			container.RegisterInstance(this);
			InitializeComponent();
			DataContext = this;
		}

		#region IViewPage

		/// <inheritdoc />
		public void OnActivate()
		{
			_isActive = true;
			// The busy tab only shows for the active page, so activation must restore whatever
			// state a load started while the page was hidden.
			if (_isBussy)
			{
				_busyService.ShowBusyTab(Lang.LoadingData);
			}
			else
			{
				_busyService.HideBusyTab();
			}

			//Add Ribbon tab
			var tab = _ribbonService.ShowTab(Lang.UsersPermissions);
			tab?.SetDataContext(this);
			
		}

		/// <inheritdoc />
		public void OnDeactivate()
		{
			_isActive = false;
			// remove Ribbon tab
			_ribbonService.HideTab(Lang.UsersPermissions);
		}

		#endregion

		/// <inheritdoc />
		public void Initialize()
		{
			_ribbonService.AddTab((ControlTemplate)Resources[Keys.UsersPermissionsTab]);
			// Subscribing with keepSubscriberReferenceAlive true keeps this page alive for as long
			// as the event exists, even after it is removed from the region.
			_eventAggregator.GetEvent<AdminModeEvent>().Subscribe(AdminModeChanged, true);
			LoadData();
		}

		/// <summary>
		/// Async void: callers cannot await it, and two overlapping calls (for example a double
		/// refresh) both write Roles and UsersData, with the last one to finish winning.
		/// </summary>
		private async void LoadData()
		{
			_isBussy = true;

			// отображаем информирующую надпись
			if (_isActive) _busyService.ShowBusyTab(Lang.LoadingData);

			// Emptying both lists first means a failed request leaves an empty grid instead of
			// stale data.
			Roles = new List<string>();
			UsersData = new ObservableCollection<UserData>();

			// Runs on a worker thread, so Roles and UsersData are set off the UI thread; WPF
			// forwards PropertyChanged for plain properties to the dispatcher.
			await Task.Run(() =>
			{
				// Список ролей 
				try
				{
					// Any failure here is swallowed, leaving Roles empty; the users request still
					// runs.
					dynamic roleData = JsonConvert.DeserializeObject(RemoteFunctions.Current.LoadJsonFile("Roles"));
					this.Roles = roleData.Roles.ToObject<List<string>>();
				}
				catch { }

				// Список пользователей с ролями
				try
				{
					var param = new FormUrlEncodedContent(new[]
					{
						new KeyValuePair<string, string>("admin_uuid", AccessControl.Current.UserUuid),
						new KeyValuePair<string, string>("user_uuid", ""),
					});
					dynamic data = JsonConvert.DeserializeObject(RemoteFunctions.Current.LoadJsonFile("UserData", param));
					this.UsersData = data.User.ToObject<ObservableCollection<UserData>>();
				}
				catch { }

				//Для плавности
				Thread.Sleep(500);
			});

			// Reached even when both requests failed, because their exceptions never leave the
			// worker.
			_isBussy = false;
			if (_isActive) _busyService.HideBusyTab();
		}

		#region EventHandlers

		/// <summary>
		/// Для вкладки с админстративными функциями добавляем и удяляем view при необходимости
		/// Этодля того чтобы избежать проблемы с переключением режимов аккаунтов у одного пользователя на разных устройствах 
		/// т.к. при каждом запросе идентификации считывает текущий аккаунт и не знает на каком устройстве или в какой вкладке данный запрос был отправлен
		/// </summary>
		/// <param name="value"></param>
		private void AdminModeChanged(bool value)
		{
			// Looks the page up by type, so at most one instance is expected in the "main" region.
			var exist = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType() == typeof(UsersPermissionsPage));

			if (value)
			{
				if (exist == null)
				{
					// Registers the view only when it is absent, so turning admin mode on twice
					// does not add a second tab.
					_regionManager.RegisterViewWithRegion("main", typeof(UsersPermissionsPage));
				}

				_regionManager.RequestNavigate("main", nameof(UsersPermissionsPage));
			}
			else
			{
				if (exist != null)
				{
					// удаляем вкладку со всеми вытекающими 
					_regionManager.Regions["main"].Remove(exist);
				}
			}
		}

		#endregion



		#region INotifyPropertyChanged

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// This method is called by the Set accessor of each property.
		/// The <see cref="T:CallerMemberNameAttribute" /> that is applied to the optional <paramref name="propertyName" />
		/// parameter causes the property name of the caller to be substituted as an argument.
		/// </summary>
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region UI events
		private void RefreshButton_Click(object sender, RoutedEventArgs e)
		{
			LoadData();
		}

		private void UsersPermissionsGrid_OnDoubleClick(object sender, GridCellDoubleTappedEventArgs e)
		{
			// The dialog edits the grid's UserData record directly, so a successful save shows up
			// in the grid without reloading.
			_childWindowService.ShowChildWindow(new EditUserPermissions((UserData) e.Record, Roles));
		}
		#endregion
    }
}
