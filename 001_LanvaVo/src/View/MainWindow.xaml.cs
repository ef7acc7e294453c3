/*
 * Hosts the program's main ribbon window and steers what it shows. It connects to a device, opens
 * saved files and checks for program updates. A connect request sets a flag and connects on a
 * background task. The connection's "Connected" change then loads the Prism module named after the
 * device brand, starts its startable class and navigates the "main" region to InfoPage.
 * Access-control changes republish service and admin state through the event aggregator, and a
 * denied device disconnects it. Much of the work runs on background tasks, so UI calls go through
 * Dispatcher.Invoke.
 */
using Microsoft.Practices.Unity;
using LanvaVo.Annotations;
using LanvaVo.Common.Results;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Properties;
using LanvaVo.Resources;
using LanvaVo.Services;
using LanvaVo.Services.UIAccess;
using LanvaVo.Services.UIAccess.SettingsTypes;
using Notification.Wpf.Constants;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using cLabel = System.Windows.Controls.Label;
using cMessageBox = Xceed.Wpf.Toolkit.MessageBox;
using Forms = System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace LanvaVo.View
{
    public partial class MainWindow : INotifyPropertyChanged
    {
        IRegionManager _regionManager;
        DeviceConnection _connection;
        BusyService _busyService;
        /// <summary>
        /// Read from the active branding on every get, so the title follows the brand rather than
        /// any window field.
        /// </summary>
        public string WindowTitle { get { return Branding.Current.BrandInfo.MainWindowTitle; } }
        readonly IUnityContainer _container;
        ChildWindowService _childWindowService;
        IModuleManager _moduleManager;
        /// <summary>
        /// Reset to true on every handled "Connected" change, then overwritten by StartModule from
        /// the device-access settings. When it is false, LoadDeviceModules skips navigation and
        /// LoadServiceModules deactivates views and disconnects.
        /// </summary>
        public bool dozwolonePolaczenie = true;
        AccessControl _accessControl;
        /// <summary>
        /// The setter compares with Equals first, so assigning the same instance raises no
        /// PropertyChanged.
        /// </summary>
        public AccessControl AccessControl
        {
            get { return _accessControl; }
            private set
            {
                if (Equals(_accessControl, value)) return;
                _accessControl = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each UI_ property queries the brand's visibility settings anew on every read. None of
        /// them raises PropertyChanged, so a binding keeps the value it read when it was evaluated.
        /// </summary>
        public Visibility UI_MainContextMenu
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu);
            }
        }
        
            /// <summary>
            /// Decides whether the Polish language entry shows in the main context menu. The
            /// sibling properties below do the same for their own language codes.
            /// </summary>
            public Visibility UI_MainContextMenu_LANG_POL
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu_Lang_POL);
            }
        }
        public Visibility UI_MainContextMenu_LANG_CZE
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu_Lang_CZE);
            }
        }
        public Visibility UI_MainContextMenu_LANG_DEU
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu_Lang_DEU);
            }
        }
        public Visibility UI_MainContextMenu_LANG_ENG
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu_Lang_ENG);
            }
        }
        public Visibility UI_MainContextMenu_LANG_ROU
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu_Lang_ROU);
            }
        }
        public Visibility UI_MainContextMenu_LANG_RUS
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu_Lang_RUS);
            }
        }
        public Visibility UI_MainContextMenu_LANG_SLO
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu_Lang_SLO);
            }
        }
        public Visibility UI_MainContextMenu_LANG_UKR
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu_Lang_UKR);
            }
        }

        /// <summary>
        /// Visibility of the user registration entry, which opens RegisterUserPage through the
        /// child window service.
        /// </summary>
        public Visibility UI_MainContextMenu_UserRegistration
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.MainContextMenu_UserRegistration);
            }
        }
        /// <summary>
        /// The same element type, CheckForUpdatesFunctionality, also gates both update checks
        /// started in RibbonWindow_Loaded.
        /// </summary>
        public Visibility UI_ApplicationUpdateButton
        {
            get
            {
                return Branding.Current.BrandSettings.UIAccessManager
                                                     .GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.CheckForUpdatesFunctionality);
            }
        }

        bool _loadModulesValue;
        /// <summary>
        /// Armed by ConnectToWelder and cleared by the first handled "Connected" change. Modules
        /// therefore load once per connect request, not on every later change of that property. Its
        /// setter raises PropertyChanged under the name "_loadModules".
        /// </summary>
        bool _loadModules {
            get { return _loadModulesValue; }
            set
            {
                if (_loadModulesValue == value) return;
                _loadModulesValue = value;
                OnPropertyChanged();
            }
        }
        public MainWindow(IUnityContainer container)
        {
            _container = container;
            // Both global handlers are attached before InitializeComponent, so exceptions thrown
            // while the XAML builds are shown in a message box as well.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            // Only applies when a main window already exists; otherwise the stored language
            // setting is not pushed here.
            if (System.Windows.Application.Current.MainWindow != null) System.Windows.Application.Current.MainWindow.Language = System.Windows.Markup.XmlLanguage.GetLanguage(Properties.Settings.Default.Language);
            InitializeComponent();
            // Registering the window and the docking manager lets modules resolved later from the
            // container reach the same instances.
            container.RegisterInstance(this);
            container.RegisterInstance(dockinManager);
            // The window is its own binding source, which is how the XAML reaches WindowTitle,
            // AccessControl and the UI_ visibility properties.
            DataContext = this;
        }

        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Services are resolved at Loaded rather than in the constructor, so the constructor
            // only needs the container itself.
            _busyService = _container.Resolve<BusyService>();
            _childWindowService = _container.Resolve<ChildWindowService>();
            _regionManager = _container.Resolve<IRegionManager>();
            _moduleManager = _container.Resolve<IModuleManager>();
            AccessControl = _container.Resolve<AccessControl>();
            // Any AccessControl property change reruns LoadServiceModules(false) and
            // LoadAdminModules(false). These only republish state and hide the busy tab; they load
            // nothing.
            AccessControl.PropertyChanged += OnAccessControlPropertyChanged;
            // The roles come from the back end (or the stored ticket); the device templates depend on them.
            Task.Run(() => { AccessControl.LoadData(); _container.Resolve<DeviceConfigTemplates>(); });
            _connection = _container.Resolve<DeviceConnection>();
            // The connection's property changes drive module loading once a connect request has
            // armed _loadModules.
            _connection.PropertyChanged += OnConnectionPropertiesChanged;
            NotificationConstants.MaxWidth = 5000;

            // The stored value defaults to 1 when absent, so group headers start visible on a
            // first run.
            SetGroupHeaderVisibility(_container.Resolve<IRegistryPropertyService>().GetValue<int>("GroupHeaderVisibility", 1) == 1);
            // Of the two update checks, CheckUpdate acts only when the program is not network
            // deployed and CheckForUpdateLocalDeployment only when it is. At most one of them does
            // any work.
            CheckUpdate();
            CheckForUpdateLocalDeployment();
        }

        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Falls back to a fixed text when the exception message is null. The exception is not
            // marked handled, so WPF's default handling still follows.
            cMessageBox.Show(e.Exception.Message ?? "Nieobsługiwany wyjątek programu!", "LanvaVo", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is a plain object, so it is shown through ToString, which includes
            // the stack trace for an Exception.
            cMessageBox.Show((e.ExceptionObject ?? "Nieobsługiwany wyjątek programu!").ToString(), "LanvaVo", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        void OnConnectionPropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names, and "Connected" changes that arrive without a pending connect
            // request, are ignored.
            if (e.PropertyName == "Connected" && _loadModules)
            {
                _loadModules = false;
                dozwolonePolaczenie = true;
                // An unrecognised brand ends the attempt with an error and hides the busy tab. No
                // modules are loaded.
                if (_connection.DeviceBrand == DeviceBrand.UNKNOWN)
                {
                    MessageBox.Show(Lang.NotRecognizedDevice, Lang.Connect, MessageBoxButton.OK, MessageBoxImage.Error);
                    _busyService.HideBusyTab();
                    return;
                }
                // A service device, or a connection that dropped before this point, also stops
                // here. The busy tab is left as it is in this case.
                if (!_connection.Connected || _connection.DeviceBrand == DeviceBrand.SERVICE_DEVICE) return;
                LoadModules(_connection.DeviceBrand);
            }
        }

        void LoadDeviceModules(DeviceBrand dt)
        {
            try
            {
                _busyService.ShowBusyTab(Lang.LoadingModules);
                // The Prism module name is the brand enum's text, for example a brand value named
                // X loads module "X". It is loaded on the UI thread at Background priority.
                this.Dispatcher?.Invoke(() => { _moduleManager.LoadModule($"{dt}"); }, System.Windows.Threading.DispatcherPriority.Background);
                
                _busyService.ShowBusyTab(Lang.LoadingData);
                // StartModule may clear dozwolonePolaczenie, and the navigation below depends on
                // that result.
                StartModule($@"{dt}");
            }
            catch (Exception e)
            {
                // A failure only goes to the console. Execution still continues to the navigation
                // and InfoPage activation below.
                System.Console.WriteLine(e.Message);
            }
            if (dozwolonePolaczenie)
            {
                // The MainPage view is removed from the "main" region before navigating, so
                // InfoPage replaces it rather than sitting beside it.
                var mainView = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType().Name == "MainPage");
                if (mainView != null) { this.Dispatcher?.Invoke(() => { _regionManager.Regions["main"].Remove(mainView); }); }
                _regionManager.RequestNavigate("main", "InfoPage");
            }

            // Runs whether or not the connection was allowed. When it was not, LoadServiceModules
            // later deactivates every non-MainPage view.
            this.Dispatcher?.Invoke(() => { _container.Resolve<InfoPage>().OnActivate(); });
        }

        void StartModule(string name)
        {
            // The type is found by convention: "LanvaVo.Device." + brand + "Module", and it must
            // implement Castle's IStartable. If either lookup fails, the method returns and leaves
            // dozwolonePolaczenie unchanged.
            var module = Type.GetType("LanvaVo.Device." + name + "Module");
            if (module == null) return;
            var instance = _container.Resolve(module) as Castle.Core.IStartable;
            if (instance == null) return;
            instance.Start();
            // For a live device the permission is CanConnect from the brand's device-access
            // settings for the connected model. For an opened file there is no device, so it is
            // always allowed.
            if (_connection.Connected)
            {
                dozwolonePolaczenie = Branding.Current.DeviceAcces().GetSettings(_connection.Device.DeviceType.DeviceModel).CanConnect;
            }
            else
            {
                dozwolonePolaczenie = true;
            }
        }
        

        private void connectButton_Click(object sender, RoutedEventArgs e)
        {
            ConnectToWelder();
        }
        public void ConnectToWelder()
        {
            // Any existing connection is dropped first, so each click starts a fresh connection.
            _busyService.ShowBusyTab(Lang.Connecting);
            if (_connection.Connected) _connection.Disconnect();

            // Set before the background task starts, so the "Connected" change raised by Connect
            // finds the flag already armed.
            _loadModules = true;
            Task.Run(() =>
            { 
                // Connecting is true only while Connect runs, marking an attempt in progress to
                // anything observing the connection.
                _connection.Connecting = true;
                var connectResult = _connection.Connect(USBDevices.GetDeviceComPortName());
                _connection.Connecting = false;
                // An error is shown only when the device is not connected and the result also
                // reports failure. A successful path leaves the busy tab to the module-loading
                // chain.
                if (!_connection.Connected && !connectResult.IsSuccess())
                {
                    this.Dispatcher.Invoke(() => { _busyService.HideBusyTab(); });
                    this.Dispatcher.Invoke(() => { return MessageBox.Show(connectResult.GetMessage().GetStringMessage(), Lang.Connection, MessageBoxButton.OK, MessageBoxImage.Error); });
                }
            });
        }

        private void serviceModeButton_Click(object sender, RoutedEventArgs e)
        {
            // Loads service modules only if AccessControl.ServiceMode is set; otherwise it just
            // republishes the access state.
            LoadServiceModules(true);
        }


        void RibbonApplicationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void ContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            var contentControl = (ContentControl) sender;
            // Controls with no content are skipped, because the storyboard needs a
            // FrameworkElement target.
            if (contentControl.Content == null) return;
            var animationBuiltInDocument = (Storyboard) Resources["LoadedDocument"];
            animationBuiltInDocument.Begin((FrameworkElement) contentControl.Content);
        }
        /// <summary>
        /// OpenFile runs on a worker thread, which is why it routes its UI work through
        /// Dispatcher.Invoke. The busy tab is hidden once it returns.
        /// </summary>
        public async void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            var zft = _container.Resolve<ZgrzewyFileTools>();
            // The dialog filter comes from ZgrzewyFileTools, so the same component decides both
            // the allowed extensions and how to read the file.
            OpenFileDialog ofd = new OpenFileDialog { Filter = zft.GetFileExtensions() };
            if (ofd.ShowDialog() == true)
            {
                _busyService.ShowBusyTab(Lang.OpeningFile);
                await Task.Run(()=> {OpenFile(ofd.FileName);});
                _busyService.HideBusyTab();
            }
        }

        public void OpenFile(string fileName)
        {
            // A file replaces any live device. IsDevice is cleared so the rest of the program
            // treats the data as coming from a file.
            if (_connection.Connected) _connection.Disconnect();
            _connection.IsDevice = false;
            ZgrzewyFileTools zft = _container.Resolve<ZgrzewyFileTools>();
            zft.SetFileName(fileName, this.Dispatcher);
            Thread.Sleep(250);
            // SetFileName fills DeviceBrand; UNKNOWN is treated as a damaged file and no modules
            // are loaded.
            if (zft.DeviceBrand != DeviceBrand.UNKNOWN)
            {
                this.Dispatcher.Invoke(() => {
                    // LoadModules runs LoadServiceModules(_connection.Connected), which is false
                    // after the disconnect above. For files it therefore only republishes access
                    // state.
                    LoadModules(zft.DeviceBrand);
                });
                this.Dispatcher.Invoke(() => { _busyService.ShowBusyTab(Lang.OpeningFile); });
                // The file contents are published after the brand modules are loaded, so those
                // modules exist when the publish happens. A non-empty status text is then shown to
                // the user.
                zft.PublishFileOpen(out var statusInfo);
                this.Dispatcher.Invoke(() => { _busyService.HideBusyTab(); });
                if (!String.IsNullOrEmpty(statusInfo))
                {
                    this.Dispatcher.Invoke(() => MessageBox.Show(statusInfo, Lang.InfoMessage, MessageBoxButton.OK, MessageBoxImage.Information));
                }
                Thread.Sleep(250);
            }
            else
            {
                this.Dispatcher.Invoke(() => MessageBox.Show(Lang.FileIsDamaged, Lang.CantOpenFile, MessageBoxButton.OK, MessageBoxImage.Error));
            }
        }

        private void updateButton_Click(object sender, RoutedEventArgs e)
        {
            // UpdateURL is always built at construction, so this opens the update address through
            // the shell with its default handler.
            if (!String.IsNullOrEmpty(UpdateURL))
            {
                System.Diagnostics.Process.Start(UpdateURL);
            }
        }

        private void RibbonApplicationMenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            var changeButton = (FrameworkElement) sender;
            // The menu item's Tag holds the language code; a missing or empty Tag leaves the
            // setting unchanged.
            if (changeButton.Tag == null) return;
            var lang = (string)changeButton.Tag;
            if (String.IsNullOrEmpty(lang)) return;
            Properties.Settings.Default.Language = lang;
            Properties.Settings.Default.Save();
            // The setting is saved before the restart because the language is only applied at
            // startup, in the constructor. Restart launches a new process and Shutdown ends this
            // one.
            Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            // Disconnects the device on close, whether or not a connection exists.
            _container.Resolve<DeviceConnection>().Disconnect();
        }

        private void RegisterLanvaVo_Click(object sender, RoutedEventArgs e)
        {
            _childWindowService.ShowChildWindow(new RegisterUserPage());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Raised only by the AccessControl and _loadModules setters; the other properties here
            // never notify.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void adminModeButton_Click(object sender, RoutedEventArgs e)
        {
            LoadAdminModules(true);
        }

        /// <summary>
        /// The admin module is loaded only when asked and the user is an admin. AdminModeEvent is
        /// published with IsAdmin every time, so views can hide admin parts when the flag is false.
        /// </summary>
        public void LoadAdminModules(bool load = false)
        {
            if (load && AccessControl.IsAdmin) { _moduleManager.LoadModule("UsersPermissionsPage"); }
            _container.Resolve<IEventAggregator>().GetEvent<AdminModeEvent>().Publish(AccessControl.IsAdmin);
        }

        void OnAccessControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LoadServiceModules(false);
            LoadAdminModules(false);
        }

        private void GroupHeaderVisibility_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is read before the click is applied, so the new state is its inverse.
            SetGroupHeaderVisibility(!GroupHeaderVisibility.IsChecked);
        }

        void SetGroupHeaderVisibility(bool visible)
        {
            GroupHeaderVisibility.IsChecked = visible;
            // Updates the shared VisibilityManager state and stores 1 or 0 in the registry, which
            // the Loaded handler reads on the next start.
            VisibilityManager.GroupHeader.Visible = GroupHeaderVisibility.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            _container.Resolve<IRegistryPropertyService>().SetValue("GroupHeaderVisibility", GroupHeaderVisibility.IsChecked ? 1 : 0);
        }
        private async void CheckForUpdateLocalDeployment()
        {
            var wazneParametry = (Branding.Current.BrandSettings.UIAccessManager.GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.CheckForUpdatesFunctionality));
            // Only a Hidden result stops this check; any other visibility value lets it go on.
            if (wazneParametry == Visibility.Hidden) return;
                      
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                // The manual update button is hidden in the network-deployed case, because the
                // deployment updates itself here.
                updateButton.Visibility = Visibility.Collapsed;
                var ad = ApplicationDeployment.CurrentDeployment;
                try
                {
                    // The check runs on a worker thread so the window stays responsive.
                    var info = await Task.Run(() => ad.CheckForDetailedUpdate());

                    if (info.UpdateAvailable)
                    {
                        var doUpdate = MessageBox.Show("Jest dostępna aktualizacja.\r\nPrzeprowadzić aktualizację ?", "Aktualizacja", MessageBoxButton.OKCancel, MessageBoxImage.Question);

                        if (doUpdate == MessageBoxResult.OK)
                        {
                            try
                            {
                                _container.Resolve<BusyService>().ShowBusyWindow("Aktualizacja...");
                                // After a successful update the program shuts down and restarts so
                                // the new version runs. A download failure hides the busy window
                                // and shows the exception.
                                await Task.Run(() => ad.Update());
                                Application.Current.Shutdown();
                                Forms.Application.Restart();
                            }
                            catch (DeploymentDownloadException dde)
                            {
                                _container.Resolve<BusyService>().HideBusyWindow();
                                MessageBox.Show("Nie można zaktualizować oprogramowania! " + dde);
                            }
                        }
                    }
                }
                catch { }
            }
        }

        private async void CheckUpdate()
        {
            var wazneParametry = (Branding.Current.BrandSettings.UIAccessManager.GetSettings<UIElementVisiblitySettings>()
                                                     .IsElementVisible(UIElementType.CheckForUpdatesFunctionality));
            if (wazneParametry == Visibility.Hidden) return;
           
            if (!ApplicationDeployment.IsNetworkDeployed)
            {
                // The button text shows a checking state until the background request below
                // completes.
                updateButton.Label = Lang.Checking;
                var result = await Task.Run(() =>
                {
                    // Version 0.0.0 is the failure marker. It stays the result if the request, the
                    // JSON parse or the version parse throws.
                    var lastVersion = new Version(0, 0, 0);

                    try
                    {
                        Thread.Sleep(1000);
                        var httpWebRequest = (HttpWebRequest)WebRequest.Create(UpdateURL);
                        // An empty POST is sent; the reply is JSON whose FileInfo.Version holds
                        // the latest version string.
                        httpWebRequest.Method = "POST";
                        httpWebRequest.ContentLength = 0;

                        var httpResponce = (HttpWebResponse)httpWebRequest.GetResponse();
                        var streamReader = new StreamReader(httpResponce.GetResponseStream() ?? throw new InvalidOperationException());
                        var responseString = streamReader.ReadToEnd();

                        streamReader.Close();

                        dynamic updateInfo = JsonConvert.DeserializeObject<object>(responseString);
                        lastVersion = new Version((String)updateInfo.FileInfo.Version);
                    }
                    catch
                    {
                    }

                    return lastVersion;
                });
                // 0.0.0 means the check failed, so the user is asked to check the connection
                // instead of being told there are no updates.
                if (result == new Version(0, 0, 0))
                {
                    updateButton.Label = Lang.CheckConnection;
                }
                else if (Assembly.GetExecutingAssembly().GetName().Version >= result
                         || System.Diagnostics.Debugger.IsAttached)
                {
                    updateButton.Label = Lang.NoUpdates;
                }
                else
                {
                    updateButton.IsEnabled = true;
                    updateButton.Label = Lang.GetUpdates;
                    cMessageBox.Show(Lang.NewUpdateAvailable, Lang.InfoMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Device modules load first, so dozwolonePolaczenie is already set when LoadServiceModules
        /// checks it.
        /// </summary>
        void LoadModules(DeviceBrand dt)
        {
            LoadDeviceModules(dt);
            LoadServiceModules(_connection.Connected);
        }

        public void LoadServiceModules(bool load = false)
        {
            
            // The five service modules load only when both asked for and ServiceMode is on. They
            // load on the UI thread at Background priority.
            if (load && AccessControl.ServiceMode)
            {
                _busyService.ShowBusyTab(Lang.LoadingServiceModules);
                this.Dispatcher.Invoke(() =>
                {
                    _moduleManager.LoadModule("ProgrammerPage");
                    _moduleManager.LoadModule("EkranyPage");
                    _moduleManager.LoadModule("TekstyPage");
                    _moduleManager.LoadModule("BoardWiperPage");
                    _moduleManager.LoadModule("EkranyLCD");
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
            // The busy tab is always hidden here and AccessControlEvent is always published,
            // whether or not modules were loaded.
            _busyService.HideBusyTab();
            this.Dispatcher.Invoke(() => { _container.Resolve<IEventAggregator>().GetEvent<AccessControlEvent>().Publish(AccessControl); });
            // When StartModule denied the device, every view except MainPage in the "main" region
            // is deactivated. The user is told, and the connection is closed.
            if (!dozwolonePolaczenie)
            {
                foreach (var view in _regionManager.Regions["main"].Views)
                {
                    if (view.GetType().Name != "MainPage")
                    {
                        this.Dispatcher?.Invoke(() => { _regionManager.Regions["main"].Deactivate(view); });
                    }
                }
                MessageBox.Show(Lang.NoPermissionToConnectToDevice, Lang.InfoMessage, MessageBoxButton.OK, MessageBoxImage.Error);
                _connection.Disconnect();
            }
        }


        /// <summary>
        /// Built once at construction from the first two characters of the stored language setting,
        /// for example "de-DE" gives "de". A language change only takes effect here after the
        /// restart.
        /// </summary>
        string UpdateURL = "https://downloads.example/download.php?LanvaVo/" + Properties.Settings.Default.Language.Substring(0, 2);

    }
}
