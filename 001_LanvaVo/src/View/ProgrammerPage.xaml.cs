/*
 * Drives a page for flashing device firmware through external programmer tools. Prism calls
 * Initialize once to register the view and ribbon tab, load settings and subscribe to device and
 * access-control events; OnActivate and OnDeactivate then bind or hide the page and its ribbon
 * tab. The page copies ProgrammerService's tool list and logs into its own bound collections, and
 * sends messages the service publishes through OnPublishLog into the status line, busy window and
 * log. Programming runs on a worker thread through the selected tool, using either the chosen
 * firmware settings or a copy pointing at a user-picked file. The page's own PropertyChanged feeds
 * OnFirmwarePropertyChanged, which fills the firmware object from its program info and reopens the
 * page once data arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Notification.Wpf;
using LanvaVo.Annotations;
using LanvaVo.Services;
using LanvaVo.Device.Parameters;
using LanvaVo.Device.ZEXNv4;
using LanvaVo.MVVM;
using LanvaVo.Properties;
using LanvaVo.Resources;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Syncfusion.Data.Extensions;
using Settings = LanvaVo.Properties.Settings;

namespace LanvaVo.View
{
    public partial class ProgrammerPage : UserControl, IModule, IViewPage, IView, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly ManagementEventWatcher _usbWatcher = new ManagementEventWatcher();

        private readonly IEventAggregator _aggregator;

        private readonly IUnityContainer _container;

        private readonly DeviceConnection _connection;

        /// <summary>
        /// zarządca stron
        /// </summary>
        private readonly IRegionManager _regionManager;

        private readonly RibbonService _ribbonService;

        private readonly BusyService _busyService;

        private readonly INotificationManager _notificationManager;

        /// <summary>
        /// Resolved from the container in the constructor rather than injected.
        /// </summary>
        private ChildWindowService _childWindowService;

        private ProgrammerService _programmerService;

        /// <summary>
        /// Set by OnActivate and cleared by OnDeactivate; OnFirmwarePropertyChanged reruns
        /// OnActivate only while this is true.
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// When non-empty, OnActivate hides the busy tab, binds the page and writes this text to
        /// the log after a fixed failure line.
        /// </summary>
        private string _loadError;

        /// <summary>
        /// Last device reported while connected; passed to the firmware update check.
        /// </summary>
        private Device.IDevice _device;

        public string Title => Lang.Programmer;

        private AVRSettings _selectedFirmware;

        /// <summary>
        /// The setter raises PropertyChanged even when the same instance is assigned, so OnActivate
        /// can reassign it to rerun the bindings and OnFirmwarePropertyChanged.
        /// </summary>
        public AVRSettings SelectedFirmware
        {
            get { return _selectedFirmware; }
            set
            {
                _selectedFirmware = value;
                OnPropertyChanged();
            }
        }

        private List<AVRSettings> _firmwareList;

        public List<AVRSettings> FirmwareList
        {
            get { return _firmwareList; }
            set
            {
                if (Equals(_firmwareList, value)) return;
                _firmwareList = value;
                OnPropertyChanged();
            }
        }

        private bool _revisionHistoryExpanded;

        public bool RevisionHistoryExpanded
        {
            get { return _revisionHistoryExpanded; }
            set
            {
                if (_revisionHistoryExpanded == value) return;
                _revisionHistoryExpanded = value;
                OnPropertyChanged();
            }
        }

        private string _revisionHistoryText = string.Empty;
        public string RevisionHistoryText
        {
            get { return _revisionHistoryText; }
            set
            {
                if (string.Equals(_revisionHistoryText, value, StringComparison.Ordinal)) return;
                _revisionHistoryText = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<string> _logs = new ObservableCollection<string>();
        /// <summary>
        /// Replacing the collection also raises LogsString, because that string is derived from it.
        /// </summary>
        public ObservableCollection<string> Logs
        {
            get { return _logs; }
            set
            {
                if (Equals(_logs, value)) return;
                _logs = value;
                OnPropertyChanged(nameof(LogsString));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Lines joined with newlines; an empty log gives an empty string.
        /// </summary>
        public string LogsString => string.Join("\n", Logs.ToList());

        private ObservableCollection<ProgrammerTool> _tools;
        public ObservableCollection<ProgrammerTool> Tools
        {
            get { return _tools; }
            set
            {
                if (Equals(_tools, value)) return;
                _tools = value;
                OnPropertyChanged();
            }
        }

        private ProgrammerTool _selectedTool;

        public ProgrammerTool SelectedTool
        {
            get { return _selectedTool; }
            set
            {
                if (Equals(_selectedTool, value)) return;
                _selectedTool = value;
                OnPropertyChanged();
            }
        }

        private readonly string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\";

        /// <summary>
        /// Starts as "OK" in dark green; ShowInfo and ShowError switch the text and colour
        /// together.
        /// </summary>
        private string _errorMessage = "OK";
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;
                _errorMessage = value;
                OnPropertyChanged();
            }
        }

        private Brush _errorMessageColor = Brushes.DarkGreen;
        public Brush ErrorMessageColor
        {
            get { return _errorMessageColor; }
            set
            {
                if (Equals(_errorMessageColor, value)) return;
                _errorMessageColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public ProgrammerPage(IUnityContainer container, DeviceConnection connection, IRegionManager regionManager, RibbonService ribbonService, BusyService busyService, INotificationManager notificationManager, IEventAggregator aggregator)
        {
            InitializeComponent();
            _container = container;
            // Registering the instance makes later resolutions of ProgrammerPage from the
            // container return this same page.
            _container.RegisterInstance(this);
            _aggregator = aggregator;
            _connection = connection;
            _regionManager = regionManager;
            _ribbonService = ribbonService;
            _busyService = busyService;
            _notificationManager = notificationManager;
            _regionManager = regionManager;
            _childWindowService = _container.Resolve<ChildWindowService>();
            _programmerService = _container.Resolve<ProgrammerService>();
        }

        public void Initialize()
        {

            // AccessControlChange later adds or removes this view from the "main" region as roles
            // change.
            _regionManager.RegisterViewWithRegion("main", typeof(ProgrammerPage));

            _ribbonService.AddTab((ControlTemplate)Resources[Keys.ProgrammerTab]);

            LoadSettings();

            // Attached after LoadSettings, so property changes made while loading settings do not
            // reach the handler.
            PropertyChanged += OnFirmwarePropertyChanged;

            // The true flag keeps a strong reference to the subscriber, so the subscription lives
            // as long as the aggregator holds it.
            _aggregator.GetEvent<DeviceInitializedEvent>().Subscribe(OnDeviceInitialized, true);
            _aggregator.GetEvent<AccessControlEvent>().Subscribe(AccessControlChange, true);

            // Called directly so a device already connected before initialization is still
            // checked.
            OnDeviceInitialized(_connection.Device);
        }

        private void OnDeviceInitialized(Device.IDevice device)
        {
            // Only a connected device is stored; the update check runs on the thread pool so the
            // event publisher is not held up.
            if (_connection.Connected)
            {
                _device = device;
                Task.Run(() =>
                {
                    FirmwareUpdateCheck(_device);
                });
            }
        }

        public void OnActivate()
        {
            _isVisible = true;

            // Three cases: no firmware list yet shows the busy tab; a selection without program
            // info subscribes to that firmware so OnFirmwarePropertyChanged reopens the page when
            // the info arrives; otherwise the page and ribbon tab are bound.
            if (FirmwareList == null)
            {
                _busyService.ShowBusyTab(Lang.LoadingDataFromServer);
            }
            else if (SelectedFirmware != null && SelectedFirmware.ProgramInfo == null)
            {
                SelectedFirmware.PropertyChanged += OnFirmwarePropertyChanged;
                _busyService.ShowBusyTab(Lang.LoadingDataFromServer);
            }
            else
            {
                var firm = SelectedFirmware;
                DataContext = this;
                // Reassigning the saved selection raises PropertyChanged again so bindings refresh
                // against the new DataContext.
                SelectedFirmware = firm;
                var tab = _ribbonService.ShowTab(Lang.Programmer);
                tab?.SetDataContext(this);

                _busyService.HideBusyTab();
            }

            // Removing before adding keeps repeated activations from attaching the handler twice.
            _programmerService.PropertyChanged -= ProgrammerServiceToolListChange;
            _programmerService.PropertyChanged += ProgrammerServiceToolListChange;
            // A null sender forces an immediate refresh of tools and logs.
            ProgrammerServiceToolListChange(null, null);

            // Assigning the delegate replaces any earlier callback on the service.
            _programmerService.OnPublishLog = OnPublishLog;

            if (!string.IsNullOrEmpty(_loadError))
            {
                _busyService.HideBusyTab();
                DataContext = this;
                AddLog("Loading programmer.xml file failed.");
                AddLog(_loadError);
            }
        }
        public void OnDeactivate()
        {
            _isVisible = false;
            _ribbonService.HideTab(Lang.Programmer);
            _busyService.HideBusyTab();
            _programmerService.PropertyChanged -= ProgrammerServiceToolListChange;
        }

        private void AccessControlChange(AccessControl ac)
        {
            // The page is allowed for the Service role or the Programmer vendor role; an existing
            // view is found by comparing type names.
            var visible = ac.ContainRole("Service") || ac.ContainVendorRole("Programmer");
            var programmerPage = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType().Name == "ProgrammerPage");

            // Registering only when absent avoids a second copy of the view in the region.
            if (visible && programmerPage == null)
                _regionManager.RegisterViewWithRegion("main", typeof(ProgrammerPage));

            if (!visible && programmerPage != null)
                _regionManager.Regions["main"].Remove(programmerPage);
        }

        public void GoToProgrammerPage()
        {
            _regionManager.RequestNavigate("main", "ProgrammerPage");
        }

        public void GoToWeldsPage()
        {
            _regionManager.RequestNavigate("main", "WeldsPage");
            // The welds download is started right after the navigation request, without waiting
            // for navigation to finish.
            _container.Resolve<WeldsPage>().DownloadAndSaveWelds();
        }

        private async void ProgrammerServiceToolListChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null sender is the manual refresh from OnActivate; e is not read then because the
            // check short-circuits. Otherwise only "Tools" changes are handled.
            if (sender == null || e.PropertyName.Equals("Tools"))
            {
                // The current selection is kept so it can be matched by Name and Title in the new
                // list, whose items may be different instances.
                var tool = SelectedTool;
                Tools = _programmerService.Tools.ToObservableCollection();
                await Task.Run(() =>
                {
                    // Polls on the thread pool up to 50 times at 10 ms, at most about 500 ms,
                    // stopping early once SelectedTool is null; the await keeps the UI thread free
                    // meanwhile.
                    for (int i = 0; SelectedTool is not null && i < 50; i++)
                        Thread.Sleep(10);
                });

                if (tool is not null)
                    tool = Tools.FirstOrDefault(x => x.Name == tool.Name && x.Title == tool.Title);

                // Falls back to the first tool; stays null when the list is empty, which shows the
                // no-programmer error below.
                SelectedTool = tool ?? Tools.FirstOrDefault();
                Logs = _programmerService.Logs.ToObservableCollection();

                if (SelectedTool is not null)
                    ShowInfo(Lang.Ok);
                else
                    ShowError(Lang.NoProgrammerConnected);


                // Reconnects when disconnected, the brand is known and the saved port matches the
                // USB device's COM port, then passes the current firmware to UsbProgrammer.
                if (!_connection.Connected && _connection.DeviceBrand != DeviceBrand.UNKNOWN && _connection.Usart.PortName.Equals(USBDevices.GetDeviceComPortName()))
                {
                    _connection.Connect(_connection.Usart.PortName);
                    UsbProgrammer.SelectedFirmware = SelectedFirmware;
                }
            }
        }

        private void OnPublishLog(ProgrammerMessageType msgType, string message)
        {
            // Status only updates the status line; Error also logs in red; Busy shows the busy
            // window and logs; Log only logs; Debug logs only for administrators.
            switch (msgType)
            {
                case ProgrammerMessageType.Status:
                    ShowInfo(message);
                    break;
                case ProgrammerMessageType.Error:
                    ShowError(message);
                    break;
                case ProgrammerMessageType.Busy:
                    ShowBussyWindow(message);
                    break;
                case ProgrammerMessageType.Log:
                    AddLog(message);
                    break;
                case ProgrammerMessageType.Debug:
                    if (AccessControl.Current.IsAdmin)
                        AddLog(message);
                    break;
            }
            // Raised after every message so bindings on Logs refresh.
            OnPropertyChanged(nameof(Logs));
        }

        private void OnFirmwarePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The notification may come from another thread, so OnActivate is queued on the
            // dispatcher instead of called directly.
            if (_isVisible && (e.PropertyName == nameof(FirmwareList) || e.PropertyName == nameof(AVRSettings.ProgramInfo)))
            {
                // The firmware subscription from OnActivate is one-shot: it is removed once
                // program info arrives.
                if (e.PropertyName == nameof(AVRSettings.ProgramInfo))
                    ((System.ComponentModel.INotifyPropertyChanged)sender).PropertyChanged -= OnFirmwarePropertyChanged;
                Dispatcher?.BeginInvoke((Action)OnActivate);
            }
            // nameof(SelectedFirmware.ProgramInfo) is just "ProgramInfo", so this runs both on a
            // new selection and when the info of any watched firmware arrives.
            if (e.PropertyName == nameof(SelectedFirmware) || e.PropertyName == nameof(SelectedFirmware.ProgramInfo))
            {
                if (SelectedFirmware?.ProgramInfo != null)
                {
                    if (SelectedFirmware?.Firmware != null)
                    {
                        SelectedFirmware.Firmware.ProgramPath = SelectedFirmware.ProgramInfo.FileFindPath;
                        // Version.Parse throws on a malformed string; for "1.2.3" it yields
                        // version 1.2.3.
                        SelectedFirmware.Firmware.Version = new EmbeddedVersion(Version.Parse(SelectedFirmware.ProgramInfo.Version));

                        // True only when a texts list exists and none of its entries equals the
                        // GUID chosen on the texts page; a null list gives false, an empty list
                        // gives true. The screens check below follows the same rule.
                        SelectedFirmware.Firmware.WrongTexts = SelectedFirmware.Firmware.TextsPath != null
                            && SelectedFirmware.Firmware.TextsPath.All(i => i != TekstyPage.SelectedItemGUID);

                        SelectedFirmware.Firmware.WrongScreens = SelectedFirmware.Firmware.ScreensPath != null
                            && SelectedFirmware.Firmware.ScreensPath.All(i => i != EkranyPage.SelectedItemGUID);
                    }
                }
            }

            if (e.PropertyName == nameof(SelectedFirmware) || e.PropertyName == nameof(RevisionHistoryExpanded))
            {
                // UsbProgrammer always gets the current selection; revision history is loaded only
                // while its panel is expanded.
                UsbProgrammer.SelectedFirmware = SelectedFirmware;
                if (RevisionHistoryExpanded)
                    LoadRevisionHistory();
            }
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        /// <summary>
        /// Uruchomienie programowania
        /// </summary>
        private void UpdateFirmware_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cleared on the UI thread before the worker starts, so the new run's log starts
            // empty.
            Logs.Clear();

            // Programming runs off the UI thread; SetTool is called with the firmware's interface
            // before the selected tool programs it.
            Task.Run(() =>
            {
                if (SelectedFirmware is null)
                    return;
                
                SetTool(SelectedFirmware.SelectedInterface);
                SelectedTool?.Program(SelectedFirmware);

                _busyService.HideBusyWindow();
            });
        }

        /// <summary>
        /// Programowanie z pliku wskazanego przez użytkownika
        /// </summary>
        private void UploadFile_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // Offers ELF, HEX and BIN filters plus all files.
            ofd.Filter = "Firmware|*.elf;*.hex;*.bin|ELF|*.elf|HEX|*.hex|BIN|*.bin|All files|*.*";
            if (ofd.ShowDialog() == true)
            {
                Logs.Clear();
                Task.Run(() =>
                {
                    if (SelectedFirmware is null)
                        return;

                    SetTool(SelectedFirmware.SelectedInterface);
                    // A fresh settings object copies processor, interface, address, frequency,
                    // fuse and lock options from the selection, forces flash programming and
                    // points program info at the chosen file; the selected firmware itself is not
                    // changed.
                    var settings = new AVRSettings
                    {
                        SelectedProcessor = SelectedFirmware.SelectedProcessor,
                        SelectedInterface = SelectedFirmware.SelectedInterface,
                        ProgramFLASH = true,
                        ProgramInfo = FileSourceInfo.Create(ofd.FileName),
                        ProgramAddress = SelectedFirmware.ProgramAddress,
                        InterfaceFreq = SelectedFirmware.InterfaceFreq,
                        ProgramFUSES = SelectedFirmware.ProgramFUSES,
                        FUSES = SelectedFirmware.FUSES,
                        ProgramLOCK = SelectedFirmware.ProgramLOCK,
                        LOCKBIT = SelectedFirmware.LOCKBIT
                    };
                    SelectedTool?.Program(settings);

                    _busyService.HideBusyWindow();
                });
            }
        }

        /// <summary>
        /// Ustawienia ścieżek do programatorów
        /// </summary>
        private void ToolsPathSettings_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The dialog is prefilled with the current static tool paths and calls back on any
            // button.
            _toolsPathDialog = new ToolsPathDialog
            {
                AvrdudePath = AspProgrammer.AvrdudePath,
                AtprogramPath = AvrProgrammer.AtprogramPath,
                StlinkcliPath = SwdProgrammer.StlinkcliPath,
                ButtonClickedAction = ToolsPathDialog_ButtonClicked
            };
            _childWindowService.ShowChildWindow(_toolsPathDialog);
        }

        private ToolsPathDialog _toolsPathDialog;

        /// <summary>
        /// Only OK stores the paths in the static properties and saves them to user settings; every
        /// button lets the dialog close.
        /// </summary>
        public CanClose ToolsPathDialog_ButtonClicked(VisibleButtonsFlag button)
        {
            if (button == VisibleButtonsFlag.OkVisible)
            {
                AspProgrammer.AvrdudePath = _toolsPathDialog.AvrdudePath;
                AvrProgrammer.AtprogramPath = _toolsPathDialog.AtprogramPath;
                SwdProgrammer.StlinkcliPath = _toolsPathDialog.StlinkcliPath;

                Settings.Default.AvrdudePath = AspProgrammer.AvrdudePath;
                Settings.Default.ATProgramPath = AvrProgrammer.AtprogramPath;
                Settings.Default.ST_LINK_ProgramPath = SwdProgrammer.StlinkcliPath;
                Settings.Default.Save();
            }

            return CanClose.Yes;
        }

        private void ShowBussyWindow(string content)
        {
            _busyService.ShowBusyWindow(content);
            AddLog(content);
        }

        /// <summary>
        /// Errors are also written to the log, unlike ShowInfo.
        /// </summary>
        private void ShowError(string message)
        {
            ErrorMessage = message;
            ErrorMessageColor = Brushes.Red;
            AddLog(message);
        }

        private void ShowInfo(string message)
        {
            ErrorMessage = message;
            ErrorMessageColor = Brushes.DarkGreen;
        }

        private void AddLog(string content)
        {
            Logs.Add(content);
            // Adding to the collection does not notify LogsString, so it is raised here by hand.
            OnPropertyChanged(nameof(LogsString));
        }
    }
}
