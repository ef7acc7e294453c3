/*
 * Tracks memory as nullable counts, where Used and Free each fall back to Total minus the other
 * when not set directly. Because of that derivation, each setter also raises PropertyChanged for
 * the dependent property, and a change to Total notifies both.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvaVo.Annotations;

namespace LanvaVo.Device
{
    public class WelderMemory : IWelderMemory, INotifyPropertyChanged
    {
        private int? _used;
        private int? _free;
        private int? _total;

        public int? Total
        {
            get => _total;
            set
            {
                if (_total == value) return;
                _total = value;
                OnPropertyChanged(nameof(Used));
                OnPropertyChanged(nameof(Free));
                OnPropertyChanged();
            }
        }

        public int? Used
        {
            // Example: with _used unset, Total 100 and Free 30, Used reads 70. If Total or _free
            // is null, lifted arithmetic makes the result null.
            get => _used ?? (Total - _free);
            set
            {
                if (_used == value)
                {
                    return;
                }
                _used = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Free));
            }
        }
        
        public int? Free
        {
            get => _free ?? (Total - _used);
            set
            {
                if (_free == value)
                {
                    return;
                }
                _free = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Used));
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
