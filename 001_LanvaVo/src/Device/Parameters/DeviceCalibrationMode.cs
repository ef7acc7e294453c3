/*
 * Holds a calibration-mode switch and derives IsEnabled from an attached hydraulic actuator. The
 * mode counts as enabled only while an actuator is attached and its Sliding is false. The actuator
 * setter subscribes to the actuator's PropertyChanged, so any change the actuator reports
 * re-announces IsEnabled to listeners.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvaVo.Annotations;

namespace LanvaVo.Device.Parameters
{
    public class DeviceCalibrationMode : IDeviceCalibrationMode
    {

        private bool _activated;

        public bool Activated
        {
            get { return (_activated); }
            set
            {
                if (_activated == value)
                {
                    return;
                }

                _activated = value;
                OnPropertyChanged("Activated");
            }
        }

        public bool IsEnabled { get { return CalculateIsEnabled(); } }

        public IHydraulicActuator HydraulicActuator
        {
            get { return (_hydraulicActuator); }
            set
            {
                // The handler is detached from the old actuator first so that the old one no
                // longer raises IsEnabled here. Only values of the concrete HydraulicActuator type
                // are stored.
                if (_hydraulicActuator != null)
                {
                    _hydraulicActuator.PropertyChanged -= OnSlidingChange;
                }

                var actuator = value as HydraulicActuator;
                if (actuator != null)
                {
                    _hydraulicActuator = actuator;
                    OnPropertyChanged("IsEnabled");
                    OnPropertyChanged("HydraulicActuator");
                }

                if (_hydraulicActuator != null)
                {
                    _hydraulicActuator.PropertyChanged += OnSlidingChange;
                }
            }

        }
        
        private bool CalculateIsEnabled()
        {
            // With no actuator the left side is null, and null == false is false, so IsEnabled is
            // false.
            return _hydraulicActuator?.Sliding == false;
        }

        private HydraulicActuator _hydraulicActuator = null;
        
        private void OnSlidingChange(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("IsEnabled");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    
    }
}
