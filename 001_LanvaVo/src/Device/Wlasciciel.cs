/*
 * Holds the owner's text fields and a logo image, and raises PropertyChanged only when a value
 * actually changes. Serialize writes the three strings as a struct under the given id, using field
 * ids 1 to 3 as Unicode strings. Deserialize reads the same ids back through the setters, so a
 * changed field raises its event. The logo is not part of either method.
 */
namespace LanvaVo.Device
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Media.Imaging;
    using LanvaVo.Annotations;
    using LanvaVo.Device.Parameters;
    using LanvaVo.Services;

    public class Wlasciciel : IWelderOwner, INotifyPropertyChanged
    {
        private string _name1 = string.Empty;
        private string _name2 = string.Empty;
        private string _address1 = string.Empty;

        private BitmapSource _logo;

        public string Name1
        {
            get => this._name1;
            set
            {
                // Ordinal comparison means that a value differing only in letter case still counts
                // as a change and notifies.
                if (string.Equals(this._name1, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._name1 = value;
                this.OnPropertyChanged();
            }
        }

        public string Name2
        {
            get => this._name2;
            set
            {
                if (string.Equals(this._name2, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._name2 = value;
                this.OnPropertyChanged();
            }
        }

        public string Address1
        {
            get => this._address1;
            set
            {
                if (string.Equals(this._address1, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._address1 = value;
                this.OnPropertyChanged();
            }
        }

        public BitmapSource Logo
        {
            get => this._logo;
            set
            {
                // The static Equals handles null on either side, so clearing or setting the logo
                // from null does not throw.
                if (Equals(this._logo, value))
                {
                    return;
                }

                this._logo = value;
                this.OnPropertyChanged();
            }
        }

        public void Serialize(BinarySerializer ser, byte id = 0)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataStringUNICODE(1, this.Name1);
            ser.WriteDataStringUNICODE(2, this.Name2);
            ser.WriteDataStringUNICODE(3, this.Address1);
            // Closes the struct opened by WriteBeginStruct. The ids 1 to 3 must stay in step with
            // those read in Deserialize.
            ser.WriteEndData();
        }
        public void Deserialize(SerializableStruct data)
        {
            this.Name1 = data.GetData<string>(1);
            this.Name2 = data.GetData<string>(2);
            this.Address1 = data.GetData<string>(3);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The JetBrains annotation lets analysis tools check that the name passed matches a real
        /// property.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
