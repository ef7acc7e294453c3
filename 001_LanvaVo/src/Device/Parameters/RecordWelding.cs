/*
 * Holds a welder's recording settings as change-notifying properties: an enabled switch, a set of
 * feature flags, a list of configurable items, and a capacity and used-space pair. FreeSpace and a
 * usage text are derived from that pair. Setters return early on equal values, so listeners hear
 * only real changes. The two counters also re-announce the values derived from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using LanvaVo.Annotations;

namespace LanvaVo.Device.Parameters
{
    public class RecordWelding : IRecordWelding
    {
        /// <summary>
        /// The setter compares lists by reference. Assigning a different list with the same items
        /// still counts as a change, while editing the current list in place raises nothing.
        /// </summary>
        private IList<String> _canConfigure = new List<string>();

        public IList<string> CanConfigure
        {
            get { return (_canConfigure); }
            set
            {
                if (Equals(_canConfigure, value))
                {
                    return;
                }

                _canConfigure = value;
                OnPropertyChanged("CanConfigure");
            }
        }

        private bool _enabled = false;

        public bool Enabled
        {
            get { return (_enabled); }
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }
       
        private int _capacity = 0;

        public int Capacity
        {
            get { return (_capacity); }
            // FreeSpace and UsageText are computed on read, so a change here must also announce
            // them for bound views to refresh.
            set
            {
                if (_capacity == value)
                {
                    return;
                }

                _capacity = value;
                OnPropertyChanged("FreeSpace");
                OnPropertyChanged("UsageText");
                OnPropertyChanged("Capacity");
            }
        }

        private int _usedSpace = 0;

        public int UsedSpace
        {
            get { return (_usedSpace); }
            set
            {
                if (_usedSpace == value)
                {
                    return;
                }

                _usedSpace = value;
                OnPropertyChanged("FreeSpace");
                OnPropertyChanged("UsageText");
                OnPropertyChanged("UsedSpace");
            }
        }

        public int FreeSpace
        {
            // The result is not clamped: with Capacity 10 and UsedSpace 12 it is -2.
            get { return Capacity - UsedSpace; }
        }

        
        /// <summary>
        /// An explicit text that, when non-empty, replaces the computed usage text. Null or empty
        /// falls back to the computed form.
        /// </summary>
        string _usageText = null;
        
        private string UsedSpaceString()
        {
            // A negative count is treated as unknown, so the usage text shows "???" rather than a
            // minus sign, for example "???/10".
            if (UsedSpace < 0)
            {
                return "???";
            }
            else
            {
                return string.Format("{0}", UsedSpace);
            }
        }

        public string UsageText
        {
            // With no override text, a Capacity of 0 or less gives the count alone, such as "3".
            // Otherwise it gives count and capacity: UsedSpace 3 and Capacity 10 give "3/10".
            // Setting the override to null or an empty string returns to this computed form.
            get
            {
                if (string.IsNullOrEmpty(_usageText))
                {
                    if (Capacity <= 0)
                    {
                        return UsedSpaceString() ?? "";
                    }
                    else
                    {
                        return string.Format("{0}/{1}", UsedSpaceString(), Capacity);
                    }
                }
                else
                {
                    return _usageText;
                }
            }

            set
            {
                // The comparison is ordinal, so a change only in letter case still counts as a new
                // value and is announced.
                if (string.Equals(_usageText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _usageText = value;
                OnPropertyChanged("UsageText");
            }
        }

        private bool _weatherCondition = false;

        /// <summary>
        /// Each feature flag from here down follows the same pattern: it returns early on an equal
        /// value, then raises one notification under its own name.
        /// </summary>
        public bool WeatherCondition 
        {
            get { return (_weatherCondition); }
            set
            {
                if (_weatherCondition == value)
                {
                    return;
                }

                _weatherCondition = value;
                OnPropertyChanged("WeatherCondition");
            }
        }


        private bool _areaProtection = false;

        public bool AreaProtection
        {
            get { return (_areaProtection); }
            set
            {
                if (_areaProtection == value)
                {
                    return;
                }

                _areaProtection = value;
                OnPropertyChanged("AreaProtection");
            }
        }

        private bool _traceability = false;

        public bool Traceability
        {
            get { return (_traceability); }
            set
            {
                if (_traceability == value)
                {
                    return;
                }

                _traceability = value;
                OnPropertyChanged("Traceability");
            }
        }

        private bool _location = false;

        public bool Location
        {
            get { return (_location); }
            set
            {
                if (_location == value)
                {
                    return;
                }

                _location = value;
                OnPropertyChanged("Location");
            }
        }

        private bool _operator = false;

        public bool Operator
        {
            get { return (_operator); }
            set
            {
                if (_operator == value)
                {
                    return;
                }

                _operator = value;
                OnPropertyChanged("Operator");
            }
        }

        private bool _construction = false;

        public bool Construction
        {
            get { return (_construction); }
            set
            {
                if (_construction == value)
                {
                    return;
                }

                _construction = value;
                OnPropertyChanged("Construction");
            }
        }

        private bool _infoText = false;

        public bool InfoText
        {
            get { return (_infoText); }
            set
            {
                if (_infoText == value)
                {
                    return;
                }

                _infoText = value;
                OnPropertyChanged("InfoText");
            }
        }

        private bool _outputEnergy = false;

        public bool OutputEnergy
        {
            get { return (_outputEnergy); }
            set
            {
                if (_outputEnergy == value)
                {
                    return;
                }

                _outputEnergy = value;
                OnPropertyChanged("OutputEnergy");
            }
        }

        /// <summary>
        /// Every setter raises this with its property's own name. Capacity and UsedSpace also raise
        /// it for FreeSpace and UsageText.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call reads the handler once, so a listener removed between the
            // check and the call does not cause a null reference.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
