/*
 * Declares the data shapes and small bindable models used around a welding device. Two nested
 * interfaces describe the fields of weld records of two kinds, and two nested structs hold
 * combinable flag constants. WelderDate keeps a stored clock value that a one-shot timer refreshes
 * and re-arms while computer time is in use. DeviceType exposes a model list together with a
 * filtered view that falls back to the full list. HydraulicActuator derives force, efficiency and
 * test duration from its settable inputs, and each setter also raises PropertyChanged for every
 * computed property that depends on it, so bound views re-read the derived values.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using LanvaVo.Annotations;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;

namespace LanvaVo.Device
{
    /// <summary>
    /// Zgrzewarka rozszerzona o funkcje dodatkowe
    /// </summary>
    public partial class BascomDevice : DeviceBase, IXmlSerializable
    {
        public partial class ZexnBascomWeldParser
        {
            public ZexnBascomWeldParser() { }
        }

        /// <summary>
        /// Record shape of the first weld kind: the two diameters are plain ints next to a combined
        /// string Dn, and the timings are TimeSpan values.
        /// </summary>
        public interface IZexnBascomWeld
        {
            int Number { get; set; }
            DateTime Date { get; set; }
            string Operator { get; set; }
            string ConstructionSite { get; set; }
            int DnI { get; set; }
            int DnII { get; set; }
            string Dn { get; set; }
            double WeldingVoltage { get; set; }
            string WeldingCurrent { get; set; }
            TimeSpan WeldingTime { get; set; }
            TimeSpan CoolingTime { get; set; }
            string WeldFitting { get; set; }
            int EnvironmentTemp { get; set; }
            int InputPowerVoltage { get; set; }
            int ErrorCode { get; set; }
            bool CalibrationValidity { get; set; }
        }

        /// <summary>
        /// Record shape of the second weld kind. Its second diameter and second wall value are
        /// nullable, so they can be left null when only the first values are known, while the first
        /// values are always present.
        /// </summary>
        public interface IUhenBascomWeld
        {
            #region ### Części podstawowe ###

            int Number { get; set; }
            DateTime Date { get; set; }
            string Operator { get; set; }
            string ConstructionSite { get; set; }
            int EnvironmentTemp { get; set; }
            int HotplateAvgTemp { get; set; }
            int HotplateReqTemp { get; set; }
            int HotplateMinTemp { get; set; }
            int HotplateMaxTemp { get; set; }
            double DnI { get; set; }
            double? DnII { get; set; }
            string Dn { get; set; }
            double EnI { get; set; }
            double? EnII { get; set; }
            string En { get; set; }
            double SdrI { get; set; }
            double SdrII { get; set; }
            string SDR { get; set; }
            double Pmin { get; set; }
            double Pf { get; set; }
            double PI { get; set; }
            double PII { get; set; }
            double PIII { get; set; }
            double PS1 { get; set; }
            double PS2 { get; set; }
            TimeSpan T1 { get; set; }
            TimeSpan T2 { get; set; }
            TimeSpan T3 { get; set; }
            TimeSpan T4 { get; set; }
            TimeSpan T5 { get; set; }
            TimeSpan T6 { get; set; }
            double WeldBeadWidth { get; set; }
            int ErrorCode { get; set; }

            #endregion

            #region ### pola dodatkowe, 2 wersja protokołu ###

            /// <summary>
            /// Members of this region sit beside the base fields, so an implementation must supply
            /// them even for records that lack these values.
            /// </summary>
            double P2 { get; set; }
            string Material { get; set; }
            string Norm { get; set; }
            bool CalibrationValidity { get; set; }
            #endregion

            #region ### Dane o pogodzie ###

            /// <summary>
            /// Reads and writes the conditions as an OutdoorConditions object, while the nested
            /// structs below hold plain int flags.
            /// </summary>
            OutdoorConditions OutdoorConditions
            {
                get;
                set;
            }

            double Angle { get; set; }
            Location Location { get; set; }

            #endregion
        }


        /// <summary>
        /// The constants are distinct powers of two, so they can be OR-ed into one int and tested
        /// with AND; for example Slonce | Wiatr gives 5, and 5 &amp; SniegDeszcz is 0.
        /// </summary>
        public struct Pogoda { public const int Slonce = 1, SniegDeszcz = 2, Wiatr = 4; }
        public struct Ochrona { public const int Parasol = 1, Namiot = 2, Ogrzewanie = 4; }

    }

    /// <summary>
    /// Holds a pair of value-type bounds. Nothing here checks that Min is not greater than Max.
    /// </summary>
    public class MinMax<T>
        where T : struct
    {
        public T Min { get; set; }
        public T Max { get; set; }
    }


    /// <summary>
    /// Exposes a stored date and time split into Year..Minute for binding, together with flags
    /// saying whether date and time may be edited.
    /// </summary>
    public class WelderDate : IWelderDate, INotifyPropertyChanged
    {
        #region -- Fields --
        /// <summary>
        /// One-shot timer (AutoReset is false); each run of UpdateTime starts it again, so it keeps
        /// firing only while that method re-arms it.
        /// </summary>
        private System.Timers.Timer _timer1 = new System.Timers.Timer();
        private DateTime _now = DateTime.Now;
        #endregion

        public WelderDate()
        {
            _timer1.AutoReset = false;
            _timer1.Elapsed += time_Changed;
            // Delays the first tick until just after the next minute change: with Now.Second 42
            // and the current millisecond 300, the interval is 18 * 1000 - 300 = 17700 ms.
            _timer1.Interval = (60 - Now.Second) * 1000 - DateTime.Now.Millisecond;
            _timer1.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread because no SynchronizingObject is set, so PropertyChanged
        /// from the timer is raised off the UI thread.
        /// </summary>
        private void time_Changed(object sender, EventArgs e)
        {
            UpdateTime();
        }

        /// <summary>
        /// Copies the computer clock into Now when the minute differs and schedules the next check.
        /// When UseComputerTime is false the timer is not restarted, so automatic updates stop
        /// until UpdateTime is called again with the flag set.
        /// </summary>
        public void UpdateTime()
        {
            if (UseComputerTime)
            {
                /* Mamy co niecozeczywiste okresy czasu, liczyc należy dla chwili :) */
                var now = DateTime.Now;
                // Compares only down to the minute, so a tick inside the same minute leaves Now
                // and its notifications unchanged.
                if (Year != now.Year ||
                    Month != now.Month ||
                    Day != now.Day ||
                    Hour != now.Hour ||
                    Minute != now.Minute)
                {
                    Now = now;
                }

                // Uses the stored Now for the seconds, so if Now was not replaced above the delay
                // is based on the earlier value's second.
                _timer1.Interval = (60 - Now.Second) * 1000 - DateTime.Now.Millisecond;
                _timer1.Start();
            }
        }

        #region ### Now ###
        public DateTime Now
        {
            get { return _now; }
            set
            {
                // DateTime.Equals compares ticks; an equal value raises no events.
                if (DateTime.Equals(_now, value)) return;
                _now = value;
                // The parts are notified before Now itself because they are computed from Now and
                // have no fields of their own.
                OnPropertyChanged(nameof(Year));
                OnPropertyChanged(nameof(Month));
                OnPropertyChanged(nameof(Day));
                OnPropertyChanged(nameof(Hour));
                OnPropertyChanged(nameof(Minute));
                OnPropertyChanged();
            }
        }
        public int Year => Now.Year;
        public int Month => Now.Month;
        public int Day => Now.Day;
        public int Hour => Now.Hour;
        public int Minute => Now.Minute;
        #endregion

        #region ### UseComputerTime ###
        /// <summary>
        /// Backed by a static field, so setting it on one WelderDate changes it for every instance,
        /// and it raises no PropertyChanged.
        /// </summary>
        public bool UseComputerTime { get => _useComputerTime; set => _useComputerTime = value; }
        #endregion

        #region ### CanEditDate ###
        private bool? _canEditDate;

        /// <summary>
        /// Three-state value in which null differs from false; this class only stores it and
        /// notifies.
        /// </summary>
        public bool? CanEditDate
        {
            get { return _canEditDate; }
            set
            {
                if (Nullable.Equals(_canEditDate, value)) return;
                _canEditDate = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### CanEditTime ###
        private bool? _canEditTime;

        public bool? CanEditTime
        {
            get { return _canEditTime; }
            set
            {
                if (Nullable.Equals(_canEditTime, value)) return;
                _canEditTime = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### IPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region -- Statics --
        /// <summary>
        /// Defaults to true, so new instances follow the computer clock unless the flag is cleared.
        /// </summary>
        static bool _useComputerTime = true;
        #endregion
    }


    public class DeviceType : IDeviceType, INotifyPropertyChanged
    {
        #region ### FilteredModelList
        private System.Collections.Generic.Dictionary<DeviceModel, string> _filteredModelList;
        /// <summary>
        /// Getter results: null until a list has been assigned; DeviceModelList when the assigned
        /// list is empty; otherwise the stored copy. An empty filter therefore reads as "no
        /// filtering".
        /// </summary>
        public System.Collections.Generic.IDictionary<DeviceModel, string> FilteredModelList
        {
            get
            {
                if (_filteredModelList != null)
                {
                    return _filteredModelList.Count > 0 ? _filteredModelList : DeviceModelList;
                }

                return null;
            }

            set
            {
                // Stores a copy, so later changes to the caller's dictionary are not seen here; a
                // null value makes the Dictionary constructor throw. It notifies on every
                // assignment, even with the same contents.
                _filteredModelList = new System.Collections.Generic.Dictionary<DeviceModel, string>(value);
                OnPropertyChanged();
            }
        }
        #endregion
        #region ### DeviceBrand ###
        private DeviceBrand _deviceBrand = DeviceBrand.UNKNOWN;
        public DeviceBrand DeviceBrand
        {
            get { return _deviceBrand; }
            set
            {
                if (_deviceBrand == value) return;
                _deviceBrand = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region ### DeviceModel ###
        private DeviceModel _deviceModel;
        public DeviceModel DeviceModel
        {
            get { return _deviceModel; }
            set
            {
                if (_deviceModel == value) return;
                _deviceModel = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region #### DeviceModelList ###

        private System.Collections.Generic.IDictionary<DeviceModel, string> _deviceModelList;

        public System.Collections.Generic.IDictionary<DeviceModel, string> DeviceModelList
        {
            get { return _deviceModelList; }
            set
            {
                // Equals on dictionaries compares references, so assigning a different instance
                // with the same entries still notifies.
                if (Equals(_deviceModelList, value)) return;
                _deviceModelList = value;
                // FilteredModelList is notified too because its empty-filter fallback returns this
                // list.
                OnPropertyChanged(nameof(FilteredModelList));
                OnPropertyChanged();
            }
        }

        #endregion

        #region ### IPropertyChanged Implementation ###
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion ### IPropertyChanged Implementation ###
    }

    /// <summary>
    /// Holds the actuator settings and test parameters. ForceCalculated, Efficiency, TestTime and
    /// TestCanStart have no fields and are recomputed on every read.
    /// </summary>
    public class HydraulicActuator : IHydraulicActuator, INotifyPropertyChanged
    {
        #region ### PressureTransducer ###
        /// <summary>
        /// -1 is not one of the keys that the constructor puts into PressureTransducerList, so no
        /// entry matches until a value is set.
        /// </summary>
        private int _pressureTransducer = -1;
        public int PressureTransducer
        {
            get { return _pressureTransducer; }
            set
            {
                if (_pressureTransducer == value) return;
                _pressureTransducer = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### PressureTransducerList ###
        private System.Collections.Generic.IDictionary<int, string> _pressureTransducerList;
        public System.Collections.Generic.IDictionary<int, string> PressureTransducerList
        {
            get { return _pressureTransducerList; }
            set
            {
                if (Equals(_pressureTransducerList, value)) return;
                _pressureTransducerList = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### AkFactor ###
        private double _akFactor;

        public double AkFactor
        {
            get { return _akFactor; }
            set
            {
                if (_akFactor == value) return;
                _akFactor = value;

                // Force depends on this factor and efficiency depends on force, so both are
                // notified.
                OnPropertyChanged(nameof(ForceCalculated));
                OnPropertyChanged(nameof(Efficiency));
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### AkFactorList ###
        private System.Collections.Generic.IDictionary<double, string> _akFactorList;
        public System.Collections.Generic.IDictionary<double, string> AkFactorList
        {
            get { return _akFactorList; }
            set
            {
                if (Equals(_akFactorList, value)) return;
                _akFactorList = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### Pressure ###
        private double _pressure;

        public double Pressure
        {
            get { return _pressure; }
            set
            {
                if (_pressure == value) return;
                _pressure = value;
                OnPropertyChanged(nameof(ForceCalculated));
                OnPropertyChanged(nameof(Efficiency));
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### PressureCorrection ###
        private double _pressureCorrection;

        public double PressureCorrection
        {
            get { return _pressureCorrection; }
            set
            {
                if (_pressureCorrection == value) return;
                _pressureCorrection = value;
                // Changes here raise only their own name, since neither correction value takes
                // part in the force or efficiency calculations.
                OnPropertyChanged(nameof(PressureCorrection));
            }
        }
        #endregion

        #region ### PressureCorrectionQueue ###
        private int _pressureCorrectionQueue;

        public int PressureCorrectionQueue
        {
            get { return _pressureCorrectionQueue; }
            set
            {
                if (_pressureCorrectionQueue == value) return;
                _pressureCorrectionQueue = value;
                OnPropertyChanged(nameof(PressureCorrectionQueue));
            }
        }
        #endregion

        #region ### ForceCalculated ###
        public double ForceCalculated => CalculateForce();
        #endregion

        #region ### ForceMeasured ###
        /// <summary>
        /// Notifies only Efficiency, because the measured force is the numerator of the efficiency
        /// ratio and does not affect ForceCalculated.
        /// </summary>
        private double _forceMeasured;

        public double ForceMeasured
        {
            get { return _forceMeasured; }
            set
            {
                if (_forceMeasured == value) return;
                _forceMeasured = value;
                OnPropertyChanged(nameof(Efficiency));
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### Efficiency ###
        public int Efficiency => CalculateEfficiency();
        #endregion

        #region ### Sliding ###
        private bool _sliding;

        public bool Sliding
        {
            get { return _sliding; }
            set
            {
                if (_sliding == value) return;
                _sliding = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### TestSlideForthTime ###
        private int _testSlideForthTime;

        public int TestSlideForthTime
        {
            get { return _testSlideForthTime; }
            set
            {
                if (_testSlideForthTime == value) return;
                _testSlideForthTime = value;
                OnPropertyChanged(nameof(TestTime));
                OnPropertyChanged(nameof(TestCanStart));
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### TestSlideBackTime ###
        private int _testSlideBackTime;

        public int TestSlideBackTime
        {
            get { return _testSlideBackTime; }
            set
            {
                if (_testSlideBackTime == value) return;
                _testSlideBackTime = value;
                OnPropertyChanged(nameof(TestTime));
                OnPropertyChanged(nameof(TestCanStart));
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### TestSlideCount ###
        private int _testSlideCount;

        public int TestSlideCount
        {
            get { return _testSlideCount; }
            set
            {
                if (_testSlideCount == value) return;
                _testSlideCount = value;
                OnPropertyChanged(nameof(TestTime));
                OnPropertyChanged(nameof(TestCanStart));
                OnPropertyChanged();
            }
        }
        #endregion

        #region ### TestTime ###
        /// <summary>
        /// Whole seconds of a full test run. With forth 3, back 2 and count 4, it is (3 + 2) * 4 =
        /// 20 s; it is 0 unless TestCanStart holds.
        /// </summary>
        public TimeSpan TestTime => TimeSpan.FromSeconds((TestCanStart ? (TestSlideForthTime + TestSlideBackTime) * TestSlideCount : 0));
        #endregion

        #region ### TestCanStart ###
        /// <summary>
        /// Requires all three test settings to be strictly positive; a zero or negative value in
        /// any of them blocks it.
        /// </summary>
        public bool TestCanStart => TestSlideForthTime > 0 && TestSlideBackTime > 0 && TestSlideCount > 0;

        #endregion

        #region ### IPropertyChanged Implementation ###
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // Any name starting with "Test" also raises TestTime and TestCanStart. These go
            // straight to Invoke, not back through this method, so raising TestTime here cannot
            // recurse; listeners may still receive the same name more than once per change.
            if (propertyName != null && propertyName.StartsWith("Test"))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TestTime)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TestCanStart)));
            }
        }
        #endregion

        public HydraulicActuator()
        {
            // Fills the selectable transducer and factor lists; the factor keys are the doubles
            // assigned to AkFactor, and the strings are their display text.
            PressureTransducerList = new System.Collections.Generic.Dictionary<int, string>()
            {
                {0, "100 bar" },
                {1, "160 bar" },
            };

            AkFactorList = new System.Collections.Generic.Dictionary<double, string>()
            {
                {3.1, "3.1" },
                {4.9, "4.9" },
                {6.4, "6.4" },
                {7.1, "7.1" },
                {11.2, "11.2" },
                {24.5, "24.5" },
            };
        }

        /// <summary>
        /// Returns (Pressure / 100) * (AkFactor * 2); for example, Pressure 50 and AkFactor 3.1
        /// give 0.5 * 6.2 = 3.1.
        /// </summary>
        private double CalculateForce()
        {
            // The negated test returns 0 for a zero, negative or NaN factor.
            if (!(AkFactor > 0)) return (0.0);
            return (Pressure / 100) * (AkFactor * 2);
        }

        /// <summary>
        /// Returns measured force as a whole-number percentage of calculated force, or 0 when the
        /// calculated force is not positive, which also avoids dividing by zero.
        /// </summary>
        private int CalculateEfficiency()
        {
            if (!(ForceCalculated > 0)) return (0);
            // Measured 2.8 against calculated 3.1 gives 90.32, rounded to 90. Math.Round with no
            // mode rounds halves to the even value, so 92.5 becomes 92.
            return (int)Math.Round(ForceMeasured / ForceCalculated * 100, 0);
        }

    }
}
