/*
 * Describes a welding kit. The Polish-named properties raise PropertyChanged on real changes, and
 * read-only English properties required by IWeldingKit forward to them. Each setter behind such an
 * alias also announces the alias name, so bindings to either name stay current. The constructor
 * fills in defaults and subscribes to Silownik, so a change to D or d is re-raised as a Silownik
 * change. Serialize writes the kit as a nested binary struct with numbered field ids and pauses
 * between writes; Deserialize reads the same ids back and treats several of them as optional.
 */
namespace LanvaVo.Device
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using LanvaVo.Device.Parameters;
    using LanvaVo.Services;

    /// <summary>
    ///     Parametry zestawu zgrzewarki
    /// </summary>
    public class Zestaw : IWeldingKit, INotifyPropertyChanged
    {
        private byte _id;
        private string _nazwa;
        private string _numerFabryczny;
        private int _srednicaMin;
        private int _srednicaMax;
        private DateTime _czasKalibracji;
        private DateTime _dataWaznosciKalibracji;

        private Silownik _silownik;

        /// <summary>
        /// The Katy setter replaces this collection only when a new one is assigned; Deserialize
        /// instead clears and refills the existing instance.
        /// </summary>
        private ObservableCollection<Kat> _katy;

        private ObservableCollection<Podzespol> _podzespoly;

        private int _korektaTemp;

        private DateTime _dataProdukcji;

        private byte _maksymalneCisnienie;

        public byte ID
        {
            get => this._id;
            set
            {
                if (this._id == value)
                {
                    return;
                }

                this._id = value;
                this.NotifyPropertyChanged();
            }
        }

        public string Nazwa
        {
            get => this._nazwa;
            set
            {
                if (string.Equals(this._nazwa, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._nazwa = value;
                // Name forwards to Nazwa, so it is announced as well. The other alias-backed
                // setters pair their notifications the same way.
                this.NotifyPropertyChanged(nameof(this.Name));
                this.NotifyPropertyChanged();
            }
        }

        public string NumerFabryczny
        {
            get => this._numerFabryczny;
            set
            {
                if (string.Equals(this._numerFabryczny, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._numerFabryczny = value;
                this.NotifyPropertyChanged(nameof(this.SerialNumber));
                this.NotifyPropertyChanged();
            }
        }

        public int SrednicaMin
        {
            get => this._srednicaMin;
            set
            {
                if (this._srednicaMin == value)
                {
                    return;
                }

                this._srednicaMin = value;
                this.NotifyPropertyChanged(nameof(this.DiameterMin));
                this.NotifyPropertyChanged();
            }
        }

        public int SrednicaMax
        {
            get => this._srednicaMax;
            set
            {
                if (this._srednicaMax == value)
                {
                    return;
                }

                this._srednicaMax = value;
                this.NotifyPropertyChanged(nameof(this.DiameterMax));
                this.NotifyPropertyChanged();
            }
        }

        public DateTime DataKalibracji
        {
            get => this._czasKalibracji;
            set
            {
                if (this._czasKalibracji == value)
                {
                    return;
                }
                this._czasKalibracji = value;
                this.NotifyPropertyChanged(nameof(this.CalibrationDate));
                this.NotifyPropertyChanged();
            }
        }

        public DateTime DataWaznosciKalibracji
        {
            get => this._dataWaznosciKalibracji;
            set
            {
                if (this._dataWaznosciKalibracji == value)
                {
                    return;
                }
                this._dataWaznosciKalibracji = value;
                this.NotifyPropertyChanged(nameof(this.CalibrationValidityDate));
                this.NotifyPropertyChanged();
            }
        }

        public Silownik Silownik
        {
            get => this._silownik;
            set
            {
                // Silownik does not override Equals, so this compares references: assigning a new
                // object with equal D and d still notifies. The setter does not manage the event
                // subscription; the constructor and Deserialize subscribe the new object
                // themselves.
                if (Equals(this._silownik, value))
                {
                    return;
                }
                this._silownik = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        ///     Kąty maksymalnej o mimośrodu
        /// </summary>
        public ObservableCollection<Kat> Katy
        {
            get => this._katy;
            set
            {
                if (Equals(this._katy, value))
                {
                    return;
                }
                this._katy = value;
                this.NotifyPropertyChanged();
            }
        }

        public ObservableCollection<Podzespol> Podzespoly
        {
            get => this._podzespoly;
            set
            {
                if (Equals(this._podzespoly, value))
                {
                    return;
                }
                this._podzespoly = value;
                this.NotifyPropertyChanged(nameof(this.Components));
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        ///     korekta temeratury [C]
        /// </summary>
        public int KorektaTemp
        {
            get => this._korektaTemp;
            set
            {
                if (this._korektaTemp == value)
                {
                    return;
                }

                this._korektaTemp = value;
                this.NotifyPropertyChanged();
            }
        }

        public DateTime DataProdukcji
        {
            get => this._dataProdukcji;
            set
            {
                if (this._dataProdukcji == value)
                {
                    return;
                }

                this._dataProdukcji = value;
                // ManufactureYear is taken from this date's Year, so it is announced even when
                // only the day or month changes.
                this.NotifyPropertyChanged(nameof(this.ManufactureYear));
                this.NotifyPropertyChanged();
            }
        }

        public byte MaksymalneCisnienie
        {
            get => this._maksymalneCisnienie;
            set
            {
                if (this._maksymalneCisnienie == value)
                {
                    return;
                }

                this._maksymalneCisnienie = value;
                this.NotifyPropertyChanged();
            }
        }

        // od IWeldingKit

        public string Name => this.Nazwa;

        public string SerialNumber => this.NumerFabryczny;

        public int ManufactureYear => this.DataProdukcji.Year;

        public int DiameterMin => this.SrednicaMin;

        public int DiameterMax => this.SrednicaMax;

        /// <summary>
        /// Nullable only to match the interface; a DateTime value type is never null here.
        /// </summary>
        public DateTime? CalibrationDate => this.DataKalibracji;

        public DateTime? CalibrationValidityDate => this.DataWaznosciKalibracji;

        /// <summary>
        /// Returns the live Podzespoly collection, not a copy.
        /// </summary>
        public IEnumerable Components => this.Podzespoly;

        #region Constructors

        public Zestaw()
        {
            // Five default angle entries, replaced by whatever the stream holds when Deserialize
            // runs. Setting through the properties raises PropertyChanged, but no handler can be
            // attached yet during construction.
            this.Katy = new ObservableCollection<Kat>(new[]
            {
                new Kat(0),
                new Kat(7.5),
                new Kat(11.25),
                new Kat(15),
                new Kat(22.5)
            });
            this.Podzespoly = new ObservableCollection<Podzespol>();
            this.Silownik = new Silownik();
            // Without this subscription, edits to D or d would not reach listeners bound to the
            // kit.
            this.Silownik.PropertyChanged += this.Silownik_PropertyChanged;
            // Defaults: calibrated now, calibration valid for one year, produced now, all in local
            // time from DateTime.Now.
            this.DataWaznosciKalibracji = DateTime.Now.AddYears(1);
            this.DataKalibracji = DateTime.Now;
            this.DataProdukcji = DateTime.Now;
        }

        #endregion

        /// <summary>
        /// Turns a change of D or d into a Silownik notification, so views bound to the kit
        /// refresh.
        /// </summary>
        private void Silownik_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.Silownik));
        }

        /// <summary>
        /// sleep is the pause in milliseconds and blocks the calling thread. There are seven fixed
        /// pauses plus one per angle and one per component, so the default five angles, no
        /// components and 200 ms give 12 pauses, or 2.4 s.
        /// </summary>
        public void Serialize(BinarySerializer ser, byte id = 0, int sleep = 200)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataStringACSII(1, this.Nazwa);
            Thread.Sleep(sleep);
            ser.WriteDataStringACSII(2, this.NumerFabryczny);
            Thread.Sleep(sleep);

            // Field 3 is a nested struct holding D under id 1 and d under id 2, matching what
            // Deserialize reads.
            ser.WriteBeginStruct(3);
            // The ushort cast keeps the low 16 bits, so values outside 0 to 65535 wrap; for
            // example, -1 becomes 65535.
            ser.WriteDataU16(1, (ushort)this.Silownik.D);
            ser.WriteDataU16(2, (ushort)this.Silownik.d);
            ser.WriteEndData();
            Thread.Sleep(sleep);
            ser.WriteDataU16(4, (ushort)this.SrednicaMin);
            ser.WriteDataU16(5, (ushort)this.SrednicaMax);
            Thread.Sleep(sleep);
            // The dates are written with ids 6 and 7 through a DateTime Serialize extension;
            // Deserialize reads them back as nested structs cast to DateTime.
            this.DataKalibracji.Serialize(ser, 6);
            this.DataWaznosciKalibracji.Serialize(ser, 7);
            Thread.Sleep(sleep);
            // The sbyte cast wraps values outside -128 to 127; for example, 130 becomes -126.
            ser.WriteDataS8(10, (sbyte)this.KorektaTemp);
            this.DataProdukcji.Serialize(ser, 11);
            ser.WriteDataU8(12, this.MaksymalneCisnienie);

            // Every angle uses id 0 and is stored in hundredths: 11.25 becomes 1125 and 7.5
            // becomes 750. The integer cast truncates any further decimals, so 7.555 is stored as
            // 755.
            ser.WriteBeginStruct(8);
            foreach (var kat in this.Katy)
            {
                ser.WriteDataU16(0, (ushort)(kat.Value * 100));
                Thread.Sleep(sleep);
            }
            ser.WriteEndData();
            Thread.Sleep(sleep);

            // Component names are written as ASCII strings, each under id 0, in collection order.
            ser.WriteBeginStruct(9);
            foreach (var podzespol in this.Podzespoly)
            {
                ser.WriteDataStringACSII(0, podzespol.Nazwa);
                Thread.Sleep(sleep);
            }
            ser.WriteEndData();
            // The first WriteEndData closes the component list; this second one closes the kit
            // struct opened under id at the start.
            ser.WriteEndData();
            Thread.Sleep(sleep);
        }

        public void Deserialize(SerializableStruct data)
        {
            this.Nazwa = data.GetData<string>(1);
            // When field 2 is absent, the current serial number is kept.
            if (data.ExistsID(2))
            {
                this.NumerFabryczny = data.GetData<string>(2);
            }

            // A new Silownik is built rather than the existing one updated, so the Silownik setter
            // notifies; the new object is then subscribed on the next lines.
            var sil = new Silownik
                { D = data.GetData<SerializableStruct>(3).GetData<ushort>(1), d = data.GetData<SerializableStruct>(3).GetData<ushort>(2) };
            this.Silownik = sil;
            this.Silownik.PropertyChanged += this.Silownik_PropertyChanged;
            // Read as ushort and widened to int, so the values fall in 0 to 65535.
            this.SrednicaMin = data.GetData<ushort>(4);
            this.SrednicaMax = data.GetData<ushort>(5);
            if (data.ExistsID(6))
            {
                this.DataKalibracji = data.GetData<SerializableStruct>(6).Cast<DateTime>();
            }

            if (data.ExistsID(7))
            {
                this.DataWaznosciKalibracji = data.GetData<SerializableStruct>(7).Cast<DateTime>();
            }

            // Clearing and refilling the same instance lets subscribers see Reset and Add events
            // instead of losing their collection reference. The stream order is kept.
            this.Katy.Clear();
            foreach (var katTable in data.GetData<SerializableStruct>(8).Data.Select(k => k.Cast<ushort>()))
            {
                // Dividing by 100 undoes the hundredths scaling; for example, 2250 becomes 22.5.
                this.Katy.Add(new Kat(katTable / (double)100));
            }
            
            this.Podzespoly.Clear();
            foreach (var podzespol in data.GetData<SerializableStruct>(9).Data.Select(k => k.Cast<string>()))
            {
                this.Podzespoly.Add(new Podzespol { Nazwa = podzespol });
            }

            // Fields 10 to 12 are optional; when one is absent, the current value, such as a
            // constructor default, is kept.
            if (data.ExistsID(10))
            {
                this.KorektaTemp = data.GetData<sbyte>(10);
            }
            if (data.ExistsID(11))
            {
                this.DataProdukcji = data.GetData<SerializableStruct>(11).Cast<DateTime>();
            }
            if (data.ExistsID(12))
            {
                this.MaksymalneCisnienie = data.GetData<byte>(12);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
