/*
 * Drives a Prism module page for wiping a board and programming its firmware. Initialize registers
 * the view and its ribbon tab, follows access-control changes and starts fetching firmware for
 * each entry in Boards in the background. OnActivate binds the page and tab and hooks
 * programmer-service, log and connection events, which OnDeactivate unhooks again. Connecting to a
 * service device opens the download step, which saves weld memory to a .bin file. Finishing or
 * skipping that step opens the wipe step, which sends a command and disconnects. UploadFirmware
 * closes the connection, programs the selected board through the selected tool, then reconnects if
 * the cable is present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using LanvaVo.Device.Parameters;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Syncfusion.Data.Extensions;
using Path = System.IO.Path;

namespace LanvaVo.View
{
	public partial class BoardWiperPage : IModule, IViewPage, INotifyPropertyChanged
	{
		private readonly IUnityContainer _container;
		private readonly DeviceConnection _connection;
		private readonly IRegionManager _regionManager;
		private readonly IEventAggregator _aggregator;
		private readonly ProgrammerService _programmerService;
		private readonly RibbonService _ribbonService;
		private readonly BusyService _busyService;
		private readonly ChildWindowService _childWindowService;
		private IEventAggregator agregator;
		private ObservableCollection<ProgrammerTool> _tools;
		private ProgrammerTool _selectedTool;
		private IEnumerable<BoardInfo> _boards;
		private BoardInfo _selectedBoard;
		private ObservableCollection<string> _logs;
		/// <summary>
		/// The trailing backslash lets a file name be appended directly. This path serves only as
		/// the save dialog's starting folder when no dump name is set.
		/// </summary>
		private readonly string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)  + @"\";
		/// <summary>
		/// Folder for the timestamped weld dump name proposed when a service device connects.
		/// </summary>
		private readonly string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\";
		/// <summary>
		/// The Enabled/Expanded pairs gate the two steps. Download opens on connecting to a service
		/// device. Wipe opens after download ends or is skipped. Both close when the connection is
		/// down.
		/// </summary>
		private bool _downloadEnabled;
		private bool _downloadExpanded;
		private bool _wipeEnabled;
		private bool _wipeExpanded;
		private string _weldsFileName = "";


		public ObservableCollection<ProgrammerTool> Tools
		{
			get => _tools;
			set { if (Equals(_tools, value)) return; _tools = value; NotifyPropertyChanged(); }
		}

		public ProgrammerTool SelectedTool
		{
			get => _selectedTool;
			set { if (Equals(_selectedTool, value)) return; _selectedTool = value; NotifyPropertyChanged(); }
		}

		public IEnumerable<BoardInfo> Boards
		{
			get => _boards;
			set { if (Equals(_boards, value)) return; _boards = value; NotifyPropertyChanged(); }
		}

		public BoardInfo SelectedBoard
		{
			get => _selectedBoard;
			set { if (Equals(_selectedBoard, value)) return; _selectedBoard = value; NotifyPropertyChanged(); }
		}

		public ObservableCollection<string> Logs
		{
			get => _logs;
			set { if (Equals(_logs, value)) return; _logs = value; NotifyPropertyChanged(); }
		}

		public bool DownloadEnabled
		{
			get => _downloadEnabled;
			set { if (_downloadEnabled == value) return; _downloadEnabled = value; NotifyPropertyChanged();  }
		}

		public bool DownloadExpanded
		{
			get => _downloadExpanded;
			set { if (_downloadExpanded == value) return; _downloadExpanded = value; NotifyPropertyChanged();  }
		}

		public bool WipeEnabled
		{
			get => _wipeEnabled;
			set { if (_wipeEnabled == value) return; _wipeEnabled = value; NotifyPropertyChanged();  }
		}

		public bool WipeExpanded
		{
			get => _wipeExpanded;
			set { if (_wipeExpanded == value) return; _wipeExpanded = value; NotifyPropertyChanged();  }
		}

		public string WeldsFileName
		{
			get => _weldsFileName;
			set { if (string.Equals(_weldsFileName, value, StringComparison.Ordinal)) return; _weldsFileName = value; NotifyPropertyChanged(); }
		}

		public string Title => Lang.BoardWiper;

		

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The page registers itself in the container, so later resolves of this type return this
		/// object. The board list holds one fixed entry, which is selected at once so
		/// UploadFirmware has a board to read.
		/// </summary>
		public BoardWiperPage(IUnityContainer container, DeviceConnection connection, IRegionManager regionManager, RibbonService ribbonService, IEventAggregator aggregator)
		{
			InitializeComponent();
			_container = container;
			_container.RegisterInstance(this);
			_connection = connection;
			_regionManager = regionManager;
			_ribbonService = ribbonService;
			_aggregator = aggregator;
			_busyService = _container.Resolve<BusyService>();
			_programmerService = _container.Resolve<ProgrammerService>();
			_childWindowService = _container.Resolve<ChildWindowService>();
			Boards = new List<BoardInfo>
			{
				new BoardInfo { Processor = "ATmega2560", RemoteFileGUID = "A8AE80D4-E54B-4DD7-9FE1-AB125F54C74A", FUSES = "CFD9FC" }
			};
			SelectedBoard = Boards.FirstOrDefault();
		}

		/// <summary>
		/// DownloadFirmware is not awaited, so a board's LocalFileName and FirmwareAvailable can
		/// change after the page is already shown.
		/// </summary>
		public void Initialize()
		{
			_regionManager.RegisterViewWithRegion("main", typeof(BoardWiperPage));
			_ribbonService.AddTab((System.Windows.Controls.ControlTemplate)Resources["boardWiperTab"]);
			// Passing true keeps a strong reference to the handler, so the subscription lives as
			// long as the aggregator.
			_aggregator.GetEvent<AccessControlEvent>().Subscribe(AccessControlChange, true);
			DownloadFirmware();
		}

		/// <summary>
		/// Calling the tool-list handler with a null sender forces the initial load of tools,
		/// selection and logs. A connection is opened straight away if the cable is already
		/// present, since no cable event would arrive for it.
		/// </summary>
		public void OnActivate()
		{
			DataContext = this;
			var tab = _ribbonService.ShowTab(Lang.BoardWiper);
			tab?.SetDataContext(this);
			_programmerService.PropertyChanged += ProgrammerServiceToolListChange;
			ProgrammerServiceToolListChange(null, null);
			_programmerService.OnPublishLog += OnPublishLog;
			_connection.PropertyChanged += OnConnectionPropertiesChanged;
			ResolveService.USB.PropertyChanged += OnConnectionPropertiesChanged;
			if (ResolveService.USB.DeviceCableConnected && !_connection.Connected)
				_connection.Connect(USBDevices.GetDeviceComPortName());
		}

		/// <summary>
		/// Detaches exactly the handlers OnActivate attached, so activating again does not
		/// subscribe twice. The access-control subscription from Initialize is kept.
		/// </summary>
		public void OnDeactivate()
		{
			_ribbonService.HideTab(Lang.BoardWiper);
			_programmerService.PropertyChanged -= ProgrammerServiceToolListChange;
			_programmerService.OnPublishLog -= OnPublishLog;
			_connection.PropertyChanged -= OnConnectionPropertiesChanged;
			ResolveService.USB.PropertyChanged -= OnConnectionPropertiesChanged;
		}

		private void AccessControlChange(AccessControl ac)
		{
			// Either the Service role or the vendor role grants access. The view is found by type
			// name, and nothing happens when the region already matches the access state.
			var hasAccess = ac.ContainRole("Service") || ac.ContainVendorRole("Board Wiper");
			var page = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType().Name == "BoardWiperPage");
			if (hasAccess && page == null)
			{
				_regionManager.RegisterViewWithRegion("main", typeof(BoardWiperPage));
			}
			if (!hasAccess && page != null)
			{
				_regionManager.Regions["main"].Remove(page);
			}
		}

		/// <summary>
		/// A null sender marks the initial load from OnActivate. On a later Tools change the list
		/// is rebuilt, the previous selection is looked up in it, and the first tool is used when
		/// that lookup fails or nothing was selected. Only ASP and AVR tools are listed, and
		/// changes to other properties are ignored.
		/// </summary>
		private async void ProgrammerServiceToolListChange(object sender, PropertyChangedEventArgs e)
		{
			if (sender == null)
			{
				Tools = _programmerService.Tools.Where(t => t.Type == ToolType.ASP || t.Type == ToolType.AVR).ToObservableCollection();
				SelectedTool = Tools.FirstOrDefault();
				Logs = _programmerService.Logs.ToObservableCollection();
			}
			else if (e.PropertyName.Equals("Tools"))
			{
				var tool = SelectedTool;
				Tools = _programmerService.Tools.Where(t => t.Type == ToolType.ASP || t.Type == ToolType.AVR).ToObservableCollection();
				await Task.Run(() => { for (int i = 0; SelectedTool != null && i < 50; i++) System.Threading.Thread.Sleep(10); });
				if (tool != null)
					tool = Tools.FirstOrDefault(x => x.Name == tool.Name && x.Title == tool.Title);
				SelectedTool = tool ?? Tools.FirstOrDefault();
				Logs = _programmerService.Logs.ToObservableCollection();
			}
		}

		private void OnPublishLog(ProgrammerMessageType msgType, string message)
		{
			// Busy messages go to the busy window, the four text kinds are appended to Logs, and
			// any other kind is dropped.
			switch (msgType)
			{
				case ProgrammerMessageType.Busy:
					_busyService.ShowBusyWindow(message);
					break;
				case ProgrammerMessageType.Status:
				case ProgrammerMessageType.Error:
				case ProgrammerMessageType.Log:
				case ProgrammerMessageType.Debug:
					// Messages come from the programming task: the bound log changes on the UI thread.
					Dispatcher.BeginInvoke(new Action(() => Logs.Add(message)));
					break;
			}
		}

		/// <summary>
		/// Serves both the device connection and the USB watcher. A cable arriving triggers a
		/// connect. Connecting to a service device proposes a dump name stamped in yyyyMMdd_HHmmss
		/// form and opens the download step. Any event seen while disconnected, whatever its name,
		/// closes both steps.
		/// </summary>
		private void OnConnectionPropertiesChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DeviceCableConnected" && ResolveService.USB.DeviceCableConnected) { _connection.Connect(USBDevices.GetDeviceComPortName()); }
			if (e.PropertyName == "Connected" && _connection.Connected && _connection.DeviceBrand == DeviceBrand.SERVICE_DEVICE)
			{
				WeldsFileName = myDocumentsPath + "pamiec_zgrzewow_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bin";
				DownloadEnabled = DownloadExpanded = true;
			}

			if (!_connection.Connected)
			{
				WipeEnabled = WipeExpanded = false;
				DownloadEnabled = DownloadExpanded = false;
			}
		}

		private async void DownloadFirmware()
		{
			// Works board by board on a pool thread. LocalFileName is set from the shared-file
			// info before GetFile runs. An exception skips the rest of that board and moves on to
			// the next one.
			await Task.Run(() =>
			{
				foreach (var b in Boards)
				{
					try
					{
						var sharedInfo = new SharedFileInfo("GUID:" + b.RemoteFileGUID);
						b.LocalFileName = sharedInfo.FullName;
						b.FirmwareAvailable = RemoteFunctions.Current.GetFile(sharedInfo);
					}
					catch { }
				}
			});
		}

		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{

		}

		private void FileNameButton_Click(object sender, RoutedEventArgs e)
		{
			SelectWeldsFileName();
		}

		private void DownloadWeldsMemory_Click(object sender, RoutedEventArgs e)
		{
			DownloadWeldsMemory();
		}

		private void WipeBoard_Click(object sender, RoutedEventArgs e)
		{
			WipeBoard();
		}

		private void SkipDownloadMemory_Click(object sender, RoutedEventArgs e)
		{
			SkipDownloadMemory();
		}

		private void UploadFirmware_OnClick(object sender, RoutedEventArgs e)
		{
			UploadFirmware();
		}
		private ToolsPathDialog _toolsPathDialog;

		private void ToolsPathSettings_OnClick(object sender, RoutedEventArgs e)
		{
			// The dialog is kept in a field so the button callback can read the edited paths back.
			_toolsPathDialog = new ToolsPathDialog
			{
				AvrdudePath = AspProgrammer.AvrdudePath,
				AtprogramPath = AvrProgrammer.AtprogramPath,
				StlinkcliPath = SwdProgrammer.StlinkcliPath,
				ButtonClickedAction = ToolsPathDialog_ButtonClicked
			};
			_childWindowService.ShowChildWindow(_toolsPathDialog);
		}

		/// <summary>
		/// OK copies the three tool paths into the programmer classes and persists them in user
		/// settings. Any button closes the dialog.
		/// </summary>
		public CanClose ToolsPathDialog_ButtonClicked(VisibleButtonsFlag button)
		{
			if (button == VisibleButtonsFlag.OkVisible)
			{
				AspProgrammer.AvrdudePath = _toolsPathDialog.AvrdudePath;
				AvrProgrammer.AtprogramPath = _toolsPathDialog.AtprogramPath;
				SwdProgrammer.StlinkcliPath = _toolsPathDialog.StlinkcliPath;
				LanvaVo.Properties.Settings.Default.AvrdudePath = AspProgrammer.AvrdudePath;
				LanvaVo.Properties.Settings.Default.ATProgramPath = AvrProgrammer.AtprogramPath;
				LanvaVo.Properties.Settings.Default.ST_LINK_ProgramPath = SwdProgrammer.StlinkcliPath;
				LanvaVo.Properties.Settings.Default.Save();
			}
			return CanClose.Yes;
		}
		/// <summary>
		/// Logs are cleared on the calling thread before the background work starts. Flash is
		/// always written, and fuses only when the board defines a FUSES string, over ISP at 1 MHz.
		/// The firmware is named by GUID in the same form that DownloadFirmware resolves.
		/// </summary>
		public void UploadFirmware()
		{
			Logs.Clear();
			Task.Run(() =>
			{
				_connection.Disconnect();
				var settings = new AVRSettings
				{
					ProgramEEPROM = false,
					ProgramFLASH = true,
					ProgramFUSES = !string.IsNullOrEmpty(SelectedBoard.FUSES),
					FUSES = SelectedBoard.FUSES,
					ProgramLOCK = false,
					ProgramBootloader = false,
					ProgramPath = "GUID:" + SelectedBoard.RemoteFileGUID,
					SelectedInterface = "ISP",
					SelectedProcessor = SelectedBoard.Processor,
					InterfaceFreq = "1mhz"
				};
				// With no tool selected nothing is programmed, but the delay, busy-window hide and
				// reconnect still run.
				SelectedTool?.Program(settings);
				// The one-second pause comes before hiding the busy window that the tool's Busy
				// messages opened.
				Task.Delay(1000).Wait();
				_busyService.HideBusyWindow();
				if (ResolveService.USB.DeviceCableConnected && !_connection.Connected)
					_connection.Connect(USBDevices.GetDeviceComPortName());
			});
		}

		/// <summary>
		/// Sends command 0x29 and reads the reply inside SendData. First comes a 16-bit block
		/// count, used only for the progress text. Then each block is preceded by a marker byte: 1
		/// means 512 bytes follow, anything else ends the loop. For example, a count of 3 with
		/// markers 1,1,1,0 writes 1536 bytes and shows 1/3, 2/3 and 3/3. Errors are added to Logs.
		/// </summary>
		public async void DownloadWeldsMemory()
		{
			_busyService.ShowBusyWindow(Lang.DownloadingWeldsMemory);
			try
			{
				await Task.Run(() =>
				{
					// File.Create overwrites an existing file. The finally closes it even when the
					// transfer throws, before the exception reaches the outer catch.
					var file = File.Create(WeldsFileName);
					try
					{
						_connection.SendData(() =>
						{

							byte[] data = new byte[512];
							var count = _connection.Stream.ReadUint16();
							int i = 0;
							while (_connection.Stream.ReadByte() == 1)
							{
								_connection.Stream.ReadBuff(data, data.Length);
								file.Write(data, 0, data.Length);
								i++;
								_busyService.ShowBusyWindow(Lang.DownloadingWeldsMemory + " " + i + "/" + count);
							}
						}, 0x29);
					}
					finally
					{
						file.Close();
					}
				});
			}
			catch (Exception ex)
			{
				Logs?.Add(ex.Message);
			}
			// Reached after success and failure alike, so wiping is offered even when the dump was
			// not saved.
			WipeEnabled = WipeExpanded = true;
			_busyService.HideBusyWindow();
		}

		public void WipeBoard()
		{
			// Command 0xFC is answered by a single byte, which is read and discarded before the
			// connection is closed.
			_connection.SendData(() =>
			{
				_connection.Stream.ReadByte();
			}, 0xFC);
			_connection.Disconnect();
		}

		/// <summary>
		/// The dialog starts in local application data when no name is set. Otherwise it starts at
		/// the current file's folder and name. Cancelling keeps the old name.
		/// </summary>
		public void SelectWeldsFileName()
		{
			var dlg = new SaveFileDialog();
			dlg.InitialDirectory = appDataPath;
			if (!string.IsNullOrEmpty(WeldsFileName))
			{
				dlg.InitialDirectory = Path.GetDirectoryName(WeldsFileName) ?? "";
				dlg.FileName = Path.GetFileName(WeldsFileName);
			}
			dlg.Filter = "Memory dump|*.bin";
			if (dlg.ShowDialog().GetValueOrDefault())
			{
				WeldsFileName = dlg.FileName;
			}
		}

		public void SkipDownloadMemory()
		{
			// Opens the wipe step without downloading memory, and does not check the connection.
			WipeEnabled = WipeExpanded = true;
		}

		/// <summary>
		/// Same pattern as the properties: the caller's name is filled in, and the handler is
		/// copied to a local before the null check.
		/// </summary>
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
