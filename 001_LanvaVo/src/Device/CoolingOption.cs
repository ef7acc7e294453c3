/*
 * Holds one cooling on/off flag and raises PropertyChanged only when an assignment actually
 * changes its value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvaVo.Annotations;

namespace LanvaVo.Device
{
    public class CoolingOption : ICooling, INotifyPropertyChanged
    {
        private bool _cooling;

        public bool Cooling
        {
            get => _cooling;
            set
            {
                // Returning early on an equal value means assigning the same flag again raises no
                // event.
                if (_cooling == value)
                    return;
                _cooling = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
