/*
 * Implements the application's start page as a Prism module. It shows the application version,
 * branding details, a revision history text fetched over HTTP, and clickable links that hand work
 * to the main window. The constructor registers the instance, computes the version and subscribes
 * to AccessControl changes so the version is recomputed. Initialize then registers and navigates
 * to the view in the "main" region, binds the page to itself, starts the start-page storyboard and
 * begins loading the revision history. Property setters raise PropertyChanged only when the value
 * actually changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Practices.Unity;
using LanvaVo.Annotations;
using LanvaVo.Device;
using LanvaVo.MVVM;
using LanvaVo.Properties;
using LanvaVo.Resources;
using LanvaVo.Services;
using LanvaVo.Services.Brandings;
using LanvaVo.Services.UIAccess;
using LanvaVo.Services.UIAccess.SettingsTypes;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;

namespace LanvaVo.View
{
    /// <summary>
    /// MainPage of the application.
    /// </summary>
    public partial class MainPage : IModule, IView, INotifyPropertyChanged
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly DeviceConnection _connection;
        private AccessControl _accessControl;

        public AccessControl AccessControl
        {
            get => _accessControl;
            private set
            {
                // Skipping equal values avoids redundant change notifications to bindings.
                if (Equals(_accessControl, value)) return;
                _accessControl = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Provides page title for the region is inserted.</summary>
        public string Title => Lang.StartPage;

        #region RevisionHistoryText (string)

        private string _revisionHistoryText;
        public string RevisionHistoryText
        {
            get => _revisionHistoryText;
            set
            {
                if (string.Equals(_revisionHistoryText, value, StringComparison.Ordinal)) return;
                _revisionHistoryText = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region RevisionHistoryExpanded (bool)

        private bool _revisionHistoryExpanded;
        public bool RevisionHistoryExpanded
        {
            get => _revisionHistoryExpanded;
            set
            {
                if (_revisionHistoryExpanded == value) return;
                _revisionHistoryExpanded = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ApplicationVersion (string)

        private string _applicationVersion;
        public string ApplicationVersion
        {
            get => _applicationVersion;
            private set
            {
                if (string.Equals(_applicationVersion, value, StringComparison.Ordinal)) return;
                _applicationVersion = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Current date

        /// <summary>
        /// Built from the clock on every read and never announced through PropertyChanged, so
        /// bindings show the year at the time they read it.
        /// </summary>
        public string CurrentDate => $"{DateTime.Now.Year}®";

        #endregion

        #region BrandCommonInfo (BrandCommonInformation)

        /// <summary>
        /// Captured from the current branding when the page is constructed; later branding changes
        /// reach the page only through the setter.
        /// </summary>
        private BrandCommonInformation _brandCommonInfo = Branding.Current.BrandInfo;
        public BrandCommonInformation BrandCommonInfo
        {
            get => _brandCommonInfo;
            set
            {
                if (Equals(_brandCommonInfo, value)) return;
                _brandCommonInfo = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region BrandCommonSettings (BrandCommonSettings)

        private BrandCommonSettings _brandCommonSettings = Branding.Current.BrandSettings;
        public BrandCommonSettings BrandCommonSettings
        {
            get => _brandCommonSettings;
            set
            {
                if (Equals(_brandCommonSettings, value))
                {
                    return;
                }

                _brandCommonSettings = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public MainPage(IUnityContainer container, DeviceConnection connection, IRegionManager regionManager, 
            IEventAggregator eventAggregator)
        {
            InitializeComponent();
            // Registering this object makes later resolves of MainPage from the container return
            // this same page.
            container.RegisterInstance(this);
            _connection = connection;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;

            // SetApplicationVersion reads the static AccessControl.Current, not the AccessControl
            // property, so it can run before that property is assigned.
            SetApplicationVersion();

            AccessControl = container.Resolve<AccessControl>();
            // Any AccessControl property change recomputes the version, so entering or leaving
            // service mode adds or drops the cache-state suffix.
            AccessControl.PropertyChanged += OnAccessControlPropertyChanged;
        }

        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion("main", typeof(MainPage));
            // The start page is the one shown at start, not the first page added to the region.
            _regionManager.RequestNavigate("main", "MainPage");
            // The data context is set here rather than in the constructor, so bindings resolve
            // only after the module is initialized.
            DataContext = this;

            PropertyChanged += MonitorRevisionHistoryExpander;

            // BeginInvoke queues the storyboard start on the UI dispatcher so it runs after
            // Initialize returns; the null check skips it when there is no dispatcher.
            Dispatcher?.BeginInvoke(new Action(() => ((Storyboard)Resources[Keys.StartPage]).Begin()));
            LoadRevisionHistory(Branding.Current.BrandInfo.RevisionHistory);
        }

        /// <summary>
        /// Clears the text first, then replaces it only on a successful HTTP status. Any failure,
        /// such as a network error or an unusable address, is swallowed and leaves the text empty.
        /// Because the method is async void, exceptions must not escape it.
        /// </summary>
        private async void LoadRevisionHistory(string url)
        {
            RevisionHistoryText = String.Empty;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var response = await httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        RevisionHistoryText = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void Www_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes the branding's web address to the shell, which opens it with the default
            // handler.
            Process.Start(Branding.Current.BrandInfo.WWW);
        }

        private void Email_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The mailto: prefix makes the shell open the default mail client, addressed to the
            // branding's e-mail.
            Process.Start($"mailto:{Branding.Current.BrandInfo.Email}");
        }

        /// <summary>
        /// The main window does the connecting; the null-conditional skips the call when there is
        /// no main window.
        /// </summary>
        private void Connect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow)?.ConnectToWelder();
        }

        private void OpenFile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow)?.OpenFile_Click(sender, e);
        }

        private void Serwis_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow)?.LoadServiceModules(true);
        }

        #region PropertyChanged

        /// <summary>This event is fired when a property value is changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>This method implements the INotifyPropertyChanged interface.</summary>
        /// <param name="propertyName">Name of the property.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional makes notification a no-op when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// The expander header shows the localized title only while expanded and is empty while
        /// collapsed.
        /// </summary>
        private void MonitorRevisionHistoryExpander(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == @"RevisionHistoryExpanded")
            {
                RevisionHistoryExpander.Header = RevisionHistoryExpanded ? Lang.RevisionHistory : "";
            }
        }

        /// <summary>
        /// In service mode with a non-empty cache state, the version gets a suffix; for example,
        /// "1.2.3" with cache state "cached" becomes "1.2.3 (cached)". Otherwise the plain version
        /// is used.
        /// </summary>
        private void SetApplicationVersion()
        {
            var appVersion = ResolveService.ApplicationVersion;
            // When there is no current AccessControl, the ?? false treats the user as not being in
            // service mode.
            if ((AccessControl.Current?.ServiceMode ?? false) && !string.IsNullOrEmpty(SharedFileInfo.CacheState))
            {
                appVersion = appVersion + " (" + SharedFileInfo.CacheState + ")";
            }

            ApplicationVersion = appVersion;
        }

        private void OnAccessControlPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            SetApplicationVersion();
        }

        /// <summary>
        /// Evaluated on each read from the branding's UI access settings and never announced, so
        /// the serial number's visibility is fixed at binding time.
        /// </summary>
        public Visibility UI_ProductSerialNumber => Branding.Current.BrandSettings.UIAccessManager.GetSettings<UIElementVisiblitySettings>(true)
              .IsElementVisible(UIElementType.ProductSerialNumber);
    }
}
