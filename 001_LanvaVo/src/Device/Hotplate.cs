/*
 * Stores hotplate readings and settings as observable properties. Each setter compares the new
 * value with its backing field and raises PropertyChanged, using the property's own name, only
 * when the value changes. The constructor fills the selectable maximum temperatures, 190 to 220 in
 * steps of 5, as a dictionary whose string values repeat the keys. No setter checks ranges, and
 * MaxTemperature is never compared against that list, so any value is stored.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvaVo.Annotations;

namespace LanvaVo.Device
{
    public class Hotplate : IHotplate, INotifyPropertyChanged
    {
        private double _temperature;
        private double _temperatureCorrection;
        private int _maxTemperature;
        private IDictionary<int, string> _maxTemperatureList;
        private int _temperatureCorrectionQueue;
        private double _power;

        public double Temperature
        {
            get => _temperature;
            set
            {
                // Doubles are compared exactly, so a value that differs only by a tiny rounding
                // amount still counts as a change and notifies.
                if (_temperature == value)
                    return;
                _temperature = value;
                OnPropertyChanged();
            }
        }

        public double TemperatureCorrection
        {
            get => _temperatureCorrection;
            set
            {
                if (_temperatureCorrection == value)
                    return;
                _temperatureCorrection = value;
                OnPropertyChanged();
            }
        }

        public int MaxTemperature
        {
            get => _maxTemperature;
            set
            {
                if (_maxTemperature == value)
                    return;
                _maxTemperature = value;
                OnPropertyChanged();
            }
        }

        public IDictionary<int, string> MaxTemperatureList
        {
            get => _maxTemperatureList;
            set
            {
                // Equals compares the dictionary references here. A new dictionary with the same
                // entries still notifies, while editing entries inside the current dictionary
                // raises nothing.
                if (Equals(_maxTemperatureList, value))
                    return;
                _maxTemperatureList = value;
                OnPropertyChanged();
            }
        }

        public int TemperatureCorrectionQueue
        {
            get => _temperatureCorrectionQueue;
            set
            {
                if (_temperatureCorrectionQueue == value)
                    return;
                _temperatureCorrectionQueue = value;
                OnPropertyChanged();
            }
        }

        public double Power
        {
            get => _power;
            set
            {
                if (_power == value)
                    return;
                _power = value;
                OnPropertyChanged();
            }
        }

        public Hotplate()
        {
            // Assigning through the property raises PropertyChanged during construction, but no
            // handler can be attached yet.
            MaxTemperatureList = new Dictionary<int, string>
            {
                { 190, "190"},
                { 195, "195"},
                { 200, "200"},
                { 205, "205"},
                { 210, "210"},
                { 215, "215"},
                { 220, "220"}
            };
        }
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
