/*
 * Abstract base for a welder device model that keeps its hardware parts behind change-notifying
 * properties, maps device actions to delegates, and raises a tick event about once a second. Every
 * property setter returns early on an equal value and otherwise raises PropertyChanged with that
 * property's name, so bound views refresh only on real changes. The constructor creates only a few
 * parts and starts a one-shot timer that ExecuteCyclicActions restarts after each tick, so ticks
 * never overlap. Setting Initialized to true broadcasts a refresh of every property and publishes
 * DeviceInitializedEvent through the service locator.
 */
using ClaySharp;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Serialization;
using Prism.Events;

namespace LanvaVo.Device
{
    /// <summary>
    /// Parts the constructor does not create (cooling, battery, power, memory, kits and the rest)
    /// stay null until something assigns them, so readers of these properties have to allow for
    /// null.
    /// </summary>
    public abstract class DeviceBase : INotifyPropertyChanged, IDevice
    {
        /// <summary>
        /// Backing field for WelidingLostFromMemoryDump, which IsWeldListFromMemoryDump also reads.
        /// </summary>
        private bool welidingLostFromMemoryDump;
        /// <summary>
        /// A System.Timers.Timer with a 1000 ms interval; with no synchronizing object its Elapsed
        /// handler runs on a thread-pool thread, so tick subscribers do not run on the UI thread.
        /// </summary>
        Timer Timer = new Timer(1000); //каждую секунду таймер вызывает действия
        /// <summary>
        /// Nothing in this class calls Initialize, and it is separate from the Initialized flag,
        /// which has to be set on its own.
        /// </summary>
        public abstract void Initialize();

        #region OnTimerTick Actions

        /// <summary>
        /// Raised synchronously from ExecuteCyclicActions on the timer thread; if one subscriber
        /// throws, the subscribers after it in the invocation list are skipped for that tick.
        /// </summary>
        public event OnTimerTickActionsHandler OnTimerTickActions;
        
        #endregion

        #region Commands

        /// <summary>
        /// CanExecute, Execute and ExecuteAsync look up delegates here; a missing key or a null
        /// delegate both make an action count as not executable.
        /// </summary>
        private Dictionary<DeviceAction, Action> _actions = new Dictionary<DeviceAction, Action>();

        /// <summary>
        /// The setter swaps the whole dictionary and notifies by reference comparison; adding or
        /// removing entries in the existing dictionary raises no change notification.
        /// </summary>
        public Dictionary<DeviceAction, Action> Actions
        {
            get { return _actions; }
            set
            {
                if (Equals(_actions, value))
                    return;
                _actions = value;
                NotifyPropertyChanged(nameof(Actions));
            }
        }

        #endregion

        #region Part: архитектура

        private bool _initialized;
        private DeviceConnection _deviceConnection;
        private string _status;
        private IDeviceType _deviceType;
        private IDeviceSerialNumber _serialNumber;
        private IDeviceProtection _deviceProtection;
        private IRecordWelding _recordWelding;
        private IHydraulicActuator _hydraulicActuator;
        private ICooling _cooling;
        private IBattery _battery;
        private IInputPower _inputPower;
        private IPowerFilter _powerFilter;
        private IOutputPower _outputPower;
        private IPowerLimits _powerLimits;
        private IPowerSettings _powerSettings;
        private IVoltageChangeSpeed _voltageChangeSpeed;
        private IDeviceDisplay _deviceDisplay;
        private IHotplate _hotplate;
        private ICables _cables;
        private IWelderMemory _welderMemory;
        private IWelderFlash _welderFlash;
        private ITemperatures _temperatures;
        private IWelderOwner _welderOwner;
        private IWelderManufacturer _welderManufacturer;
        private IDeviceCalibrationDates _calibrationDates;
        private IDeviceCalibrationMode _calibrationMode;
        private IDeviceProtection _deviceProtection1;
        private IWelderOperators _welderOperatorList;
        private IConstructionSites _constructionSiteList;
        private IList<string> _weldRecordPropertyNameList;
        private ObservableCollection<object> _weldList;
        // Версия прошивки.
        private Version _softwareVersion;
        private ITraceabilityDataBase _traceabilityDataBase;
        private IVerifyWeldFitting _verifyWeldFitting;
        private IWeldsFile _weldsFile;
        private IWeldingKits _weldingKits;
        private IManualDrainValve _manualDrainValve;
        private IWeldingModes _weldingModes;

        private Dictionary<int, string> _errorDescription;

        private FlashFile _flashFile;

        private IWelderDate _welderDate;

        private IWeldingKit _weldingKit;

        /// <summary>
        /// Computed from DeviceType, so it needs DeviceType to be non-null; the constructor sets
        /// one, and the DeviceType setter raises a change for Name as well.
        /// </summary>
        public string Name => DeviceType.DeviceModel.GetDescription();

        /// <summary>
        /// The constructor assigns a new WelderDate, so this starts non-null.
        /// </summary>
        public IWelderDate WelderDate
        {
            get => _welderDate;
            set
            {
                if (Equals(_welderDate, value)) return;
                _welderDate = value;
                NotifyPropertyChanged(nameof(WelderDate));
            }
        }

        public IWeldingKit WeldingKit
        {
            get => _weldingKit;
            set
            {
                if (Equals(_weldingKit, value)) return;
                _weldingKit = value;
                NotifyPropertyChanged(nameof(WeldingKit));
            }
        }

        /// <summary>
        /// Only true has an effect: assigning false is ignored, so once set the flag cannot be
        /// cleared. Assigning true again is not filtered and repeats every notification and the
        /// publish. The order is: this flag, the connection's Device property, then a null property
        /// name, which by the INotifyPropertyChanged convention tells listeners that all properties
        /// changed, and last the Prism event carrying this device. The publish depends on
        /// ServiceLocator.Current resolving an IEventAggregator.
        /// </summary>
        public bool Initialized
        {
            get { return _initialized; }
            set
            {
                if (value)
                {
                    _initialized = true;
                    NotifyPropertyChanged(nameof(Initialized));
                    Connection?.NotifyPropertyChanged(nameof(Connection.Device));
                    NotifyPropertyChanged(null);
                    ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<DeviceInitializedEvent>().Publish(this);
                }
            }
        }

        /// <summary>
        /// Member calls on this dynamic factory are bound at runtime, so calls such as
        /// New.SerialNumber() are resolved by the Clay factory and are not checked by the compiler.
        /// </summary>
        protected dynamic New = new ClayFactory();

        /// <summary>
        /// DeviceType is assigned first because Name reads through it. Notifications raised here
        /// reach no one, since nothing can subscribe before the constructor returns. The timer is
        /// started last, in the base constructor, so the tick cycle is already counting while a
        /// derived constructor runs, and handlers attached later are picked up from the next tick.
        /// </summary>
        protected DeviceBase()
        {
            DeviceType = new DeviceType();
            SerialNumber = New.SerialNumber();
            RecordWelding = New.RecordWelding();
            WeldList = new ObservableCollection<object>();
            WelderDate = new WelderDate();
            // With AutoReset off, each Start yields a single Elapsed, and the next interval is
            // armed only by the restart in ExecuteCyclicActions.
            this.Timer.AutoReset = false;
            this.Timer.Elapsed += ExecuteCyclicActions;
            this.Timer.Start();
        }

        /// <summary>
        /// Because the timer is re-armed only after the handlers return, the spacing between tick
        /// starts is one second plus the handlers' run time: if the handlers take 300 ms, the next
        /// tick starts about 1300 ms after the previous one.
        /// </summary>
        private void ExecuteCyclicActions(object sender, ElapsedEventArgs e)
        {
            // The restart in finally runs even if a handler throws, so ticks continue for this
            // instance.
            try
            {
                // With no subscribers this does nothing, and the timer is still restarted below.
                OnTimerTickActions?.Invoke();
            }
            finally
            {
                this.Timer.Start();
            }
        }

        /// <summary>
        /// XmlIgnore keeps the live connection out of XmlSerializer output, and the designer
        /// attribute keeps it out of designer code serialization.
        /// </summary>
        [XmlIgnore]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DeviceConnection Connection
        {
            get { return _deviceConnection; }
            set
            {
                if (Equals(_deviceConnection, value))
                    return;
                _deviceConnection = value;
                NotifyPropertyChanged(nameof(Connection));
            }
        }

        /// <summary>
        /// Strings are compared by value here, so assigning the same text again raises no
        /// notification.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                if (Equals(_status, value))
                    return;
                _status = value;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Name is raised before DeviceType because Name is computed from the new type's
        /// DeviceModel.
        /// </summary>
        public IDeviceType DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (Equals(_deviceType, value))
                    return;
                _deviceType = value;
                NotifyPropertyChanged(nameof(Name));
                NotifyPropertyChanged(nameof(DeviceType));
            }
        }

        /// <summary>
        /// The constructor assigns a Clay object built by New, so this starts non-null.
        /// </summary>
        public IDeviceSerialNumber SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (Equals(_serialNumber, value))
                    return;
                _serialNumber = value;
                NotifyPropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Backed by _deviceProtection, a different field from the DeviceProtection property below,
        /// even though both share the same interface type; assigning one leaves the other
        /// unchanged.
        /// </summary>
        public IDeviceProtection Protection
        {
            get { return _deviceProtection; }
            set
            {
                if (Equals(_deviceProtection, value))
                    return;
                _deviceProtection = value;
                NotifyPropertyChanged(nameof(Protection));
            }
        }

        /// <summary>
        /// Also created through New in the constructor.
        /// </summary>
        public IRecordWelding RecordWelding
        {
            get { return _recordWelding; }
            set
            {
                if (Equals(_recordWelding, value))
                    return;
                _recordWelding = value;
                NotifyPropertyChanged(nameof(RecordWelding));
            }
        }

        public IHydraulicActuator HydraulicActuator
        {
            get { return _hydraulicActuator; }
            set
            {
                if (Equals(_hydraulicActuator, value))
                    return;
                _hydraulicActuator = value;
                NotifyPropertyChanged(nameof(HydraulicActuator));
            }
        }

        public ICooling Cooling
        {
            get { return _cooling; }
            set
            {
                if (Equals(_cooling, value))
                    return;
                _cooling = value;
                NotifyPropertyChanged(nameof(Cooling));
            }
        }

        public IBattery Battery
        {
            get { return _battery; }
            set
            {
                if (Equals(_battery, value))
                    return;
                _battery = value;
                NotifyPropertyChanged(nameof(Battery));
            }
        }

        public IInputPower InputPower
        {
            get { return _inputPower; }
            set
            {
                if (Equals(_inputPower, value))
                    return;
                _inputPower = value;
                NotifyPropertyChanged(nameof(InputPower));
            }
        }

        public IPowerFilter InputPowerFilter
        {
            get { return _powerFilter; }
            set
            {
                if (Equals(_powerFilter, value))
                    return;
                _powerFilter = value;
                NotifyPropertyChanged(nameof(InputPowerFilter));
            }
        }

        public IOutputPower WeldingPower
        {
            get { return _outputPower; }
            set
            {
                if (Equals(_outputPower, value))
                    return;
                _outputPower = value;
                NotifyPropertyChanged(nameof(WeldingPower));
            }
        }

        public IPowerLimits WeldingPowerLimits
        {
            get { return _powerLimits; }
            set
            {
                if (Equals(_powerLimits, value))
                    return;
                _powerLimits = value;
                NotifyPropertyChanged(nameof(WeldingPowerLimits));
            }
        }

        public IPowerSettings WeldingPowerSettings
        {
            get { return _powerSettings; }
            set
            {
                if (Equals(_powerSettings, value))
                    return;
                _powerSettings = value;
                NotifyPropertyChanged(nameof(WeldingPowerSettings));
            }
        }

        public IVoltageChangeSpeed WeldingVoltageChangeSpeed
        {
            get { return _voltageChangeSpeed; }
            set
            {
                if (Equals(_voltageChangeSpeed, value))
                    return;
                _voltageChangeSpeed = value;
                NotifyPropertyChanged(nameof(WeldingVoltageChangeSpeed));
            }
        }

        public IDeviceDisplay Display
        {
            get { return _deviceDisplay; }
            set
            {
                if (Equals(_deviceDisplay, value))
                    return;
                _deviceDisplay = value;
                NotifyPropertyChanged(nameof(Display));
            }
        }

        public IHotplate Hotplate
        {
            get { return _hotplate; }
            set
            {
                if (Equals(_hotplate, value))
                    return;
                _hotplate = value;
                NotifyPropertyChanged(nameof(Hotplate));
            }
        }

        public ICables Cables
        {
            get { return _cables; }
            set
            {
                if (Equals(_cables, value))
                    return;
                _cables = value;
                NotifyPropertyChanged(nameof(Cables));
            }
        }

        public IWelderMemory WelderMemory
        {
            get { return _welderMemory; }
            set
            {
                if (Equals(_welderMemory, value))
                    return;
                _welderMemory = value;
                NotifyPropertyChanged(nameof(WelderMemory));
            }
        }

        public IWelderFlash WelderFlash
        {
            get { return _welderFlash; }
            set
            {
                if (Equals(_welderFlash, value))
                    return;
                _welderFlash = value;
                NotifyPropertyChanged(nameof(WelderFlash));
            }
        }

        public ITemperatures Temperatures
        {
            get { return _temperatures; }
            set
            {
                if (Equals(_temperatures, value))
                    return;
                _temperatures = value;
                NotifyPropertyChanged(nameof(Temperatures));
            }
        }

        public IWelderOwner WelderOwner
        {
            get { return _welderOwner; }
            set
            {
                if (Equals(_welderOwner, value))
                    return;
                _welderOwner = value;
                NotifyPropertyChanged(nameof(WelderOwner));
            }
        }

        public IWelderManufacturer WelderManufacturer
        {
            get { return _welderManufacturer; }
            set
            {
                if (Equals(_welderManufacturer, value))
                    return;
                _welderManufacturer = value;
                NotifyPropertyChanged(nameof(WelderManufacturer));
            }
        }

        public IDeviceCalibrationDates CalibrationDates
        {
            get { return _calibrationDates; }
            set
            {
                if (Equals(_calibrationDates, value))
                    return;
                _calibrationDates = value;
                NotifyPropertyChanged(nameof(CalibrationDates));
            }
        }

        public IDeviceCalibrationMode CalibrationMode
        {
            get { return _calibrationMode; }
            set
            {
                if (Equals(_calibrationMode, value))
                    return;
                _calibrationMode = value;
                NotifyPropertyChanged(nameof(CalibrationMode));
            }
        }

        /// <summary>
        /// Backed by _deviceProtection1 and independent of Protection; the two can hold different
        /// objects.
        /// </summary>
        public IDeviceProtection DeviceProtection
        {
            get { return _deviceProtection1; }
            set
            {
                if (Equals(_deviceProtection1, value))
                    return;
                _deviceProtection1 = value;
                NotifyPropertyChanged(nameof(DeviceProtection));
            }
        }

        public IWelderOperators WelderOperatorList
        {
            get { return _welderOperatorList; }
            set
            {
                if (Equals(_welderOperatorList, value))
                    return;
                _welderOperatorList = value;
                NotifyPropertyChanged(nameof(WelderOperatorList));
            }
        }

        public IConstructionSites ConstructionSiteList
        {
            get { return _constructionSiteList; }
            set
            {
                if (Equals(_constructionSiteList, value))
                    return;
                _constructionSiteList = value;
                NotifyPropertyChanged(nameof(ConstructionSiteList));
            }
        }

        /// <summary>
        /// Replacing the list notifies; changing items in the current list does not, because the
        /// setter is the only notifier.
        /// </summary>
        public IList<string> WeldRecordPropertyNameList
        {
            get { return _weldRecordPropertyNameList; }
            set
            {
                if (Equals(_weldRecordPropertyNameList, value))
                    return;
                _weldRecordPropertyNameList = value;
                NotifyPropertyChanged(nameof(WeldRecordPropertyNameList));
            }
        }

        /// <summary>
        /// The constructor starts this as an empty collection. Item adds and removes are reported
        /// by the ObservableCollection itself; this setter only reports swapping in a different
        /// collection.
        /// </summary>
        public ObservableCollection<object> WeldList
        {
            get { return _weldList; }
            set
            {
                if (Equals(_weldList, value))
                    return;
                _weldList = value;
                NotifyPropertyChanged(nameof(WeldList));
            }
        }

        /// <summary>
        /// Uses Version's overloaded ==, which compares by value: assigning a new Version 2.1
        /// object when 2.1 is already stored raises nothing.
        /// </summary>
        public Version SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                if (_softwareVersion == value)
                    return;
                _softwareVersion = value;
                NotifyPropertyChanged(nameof(SoftwareVersion));
            }
        }

        public ITraceabilityDataBase TraceabilityDataBase
        {
            get { return _traceabilityDataBase; }
            set
            {
                if (Equals(_traceabilityDataBase, value))
                    return;
                _traceabilityDataBase = value;
                NotifyPropertyChanged(nameof(TraceabilityDataBase));
            }
        }

        public IVerifyWeldFitting VerifyWeldFitting
        {
            get { return _verifyWeldFitting; }
            set
            {
                if (Equals(_verifyWeldFitting, value))
                    return;
                _verifyWeldFitting = value;
                NotifyPropertyChanged(nameof(VerifyWeldFitting));
            }
        }

        public IWeldsFile WeldsFile
        {
            get { return _weldsFile; }
            set
            {
                if (Equals(_weldsFile, value))
                    return;
                _weldsFile = value;
                NotifyPropertyChanged(nameof(WeldsFile));
            }
        }

        public IWeldingKits WeldingKits
        {
            get { return _weldingKits; }
            set
            {
                if (Equals(_weldingKits, value))
                    return;
                _weldingKits = value;
                NotifyPropertyChanged(nameof(WeldingKits));
            }
        }

        public IManualDrainValve ManualDrainValve
        {
            get { return _manualDrainValve; }
            set
            {
                if (Equals(_manualDrainValve, value))
                    return;
                _manualDrainValve = value;
                NotifyPropertyChanged(nameof(ManualDrainValve));
            }
        }

        public IWeldingModes WeldingModes
        {
            get { return _weldingModes; }
            set
            {
                if (Equals(_weldingModes, value))
                    return;
                _weldingModes = value;
                NotifyPropertyChanged(nameof(WeldingModes));
            }
        }

        /// <summary>
        /// Keyed by an int code. Only replacing the dictionary notifies; edits to the current
        /// dictionary do not.
        /// </summary>
        public Dictionary<int, string> ErrorDescription
        {
            get { return _errorDescription; }
            set
            {
                if (Equals(_errorDescription, value))
                    return;
                _errorDescription = value;
                NotifyPropertyChanged(nameof(ErrorDescription));
            }
        }

        public FlashFile FlashFile
        {
            get { return _flashFile; }
            set
            {
                if (Equals(_flashFile, value))
                    return;
                _flashFile = value;
                NotifyPropertyChanged(nameof(FlashFile));
            }
        }

        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When the name is omitted, CallerMemberName fills in the caller's member name; every
        /// setter here passes nameof explicitly, and Initialized passes null to signal that all
        /// properties changed.
        /// </summary>
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Runs the delegate on a thread-pool thread through Task.Run; an unknown key or a null
        /// delegate completes without running anything, and an exception thrown by the action
        /// surfaces at the await.
        /// </summary>
        public async Task ExecuteAsync(DeviceAction action)
        {
            if (CanExecute(action))
                await Task.Run(Actions[action]);
        }

        /// <summary>
        /// Reading a missing key throws KeyNotFoundException, and a null Actions dictionary throws
        /// as well; the catch turns either case into false, as it does a stored null delegate.
        /// </summary>
        public bool CanExecute(DeviceAction action)
        {
            try
            {
                return Actions[action] != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the delegate synchronously on the caller's thread, so a blocking action blocks the
        /// caller; the key is looked up once here and once more in CanExecute.
        /// </summary>
        public void Execute(DeviceAction action)
        {
            if (CanExecute(action))
            {
                Actions[action]();
            }
        }

        #endregion
        #region Части для реализации хитрого интерфейса IDevice

        /// <summary>
        /// The equality check keeps repeated assignments of the same value from raising
        /// PropertyChanged.
        /// </summary>
        public bool WelidingLostFromMemoryDump
        {
            get => welidingLostFromMemoryDump;
            set
            {
                if (welidingLostFromMemoryDump == value)
                    return;
                welidingLostFromMemoryDump = value;
                NotifyPropertyChanged(nameof(WelidingLostFromMemoryDump));
            }
        }

        /// <summary>
        /// Returns the same flag as WelidingLostFromMemoryDump, which callers set; nothing in this
        /// class changes it.
        /// </summary>
        public bool IsWeldListFromMemoryDump()
        {
            return WelidingLostFromMemoryDump;
        }

        #endregion
    }
}
