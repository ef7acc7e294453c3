/*
 * Holds two integer parameters, D and d. PropertyChanged is raised with the property name only
 * when a set actually changes the stored value. Zestaw subscribes to this event and re-raises it
 * as a change of its own Silownik property.
 */
namespace LanvaVo.Device
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///     Parametry siłownika
    /// </summary>
    public class Silownik : INotifyPropertyChanged
    {
        private int _D;

        private int _d;

        public int D
        {
            get => this._D;
            set
            {
                if (this._D == value)
                {
                    return;
                }

                this._D = value;
                this.NotifyPropertyChanged();
            }
        }

        public int d
        {
            get => this._d;
            set
            {
                if (this._d == value)
                {
                    return;
                }

                this._d = value;
                this.NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's name, so the setters call this with no
        /// argument.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
