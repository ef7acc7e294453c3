/*
 * Keeps a list of welding kits and an index into it, and exposes the kit at that index as the
 * current one. The current kit is null when the index is outside the list. AddAllKits, which the
 * AddAll delegate also calls, replaces the list contents with a fixed table of kits and then makes
 * the first kit current. CurrentWeldingKit is computed on read, so changing either the index or
 * the list object re-announces it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvaVo.Annotations;

namespace LanvaVo.Device.Parameters
{
    public class WeldingKits : IWeldingKits
    {
        public  IWeldingKit CurrentWeldingKit
        {
            get
            {
                // Checking both ends makes an empty list or a negative index return null instead
                // of throwing.
                if (WeldingKitIndex < 0 || WeldingKitIndex >= WeldingKitList.Count)
                {
                    return (null);
                }
                return (WeldingKitList[WeldingKitIndex]);
            }
        }

        private int _weldingKitIndex;

        public int WeldingKitIndex
        {
            get { return (_weldingKitIndex); }
            set
            {
                if (_weldingKitIndex == value)
                {
                    return;
                }

                _weldingKitIndex = value;
                OnPropertyChanged("CurrentWeldingKit");
                OnPropertyChanged("WeldingKitIndex");
            }
        }
               
        /// <summary>
        /// Replacing this list through the setter raises notifications. AddAllKits edits it in
        /// place instead, so listeners see those edits only through the collection's own change
        /// events.
        /// </summary>
        private IList<IWeldingKit> _weldingKitList = new ObservableCollection<IWeldingKit>();

        public IList<IWeldingKit> WeldingKitList
        {
            get { return (_weldingKitList); }
            set
            {
                if (Equals(_weldingKitList, value))
                {
                    return;
                }

                _weldingKitList = value;
                OnPropertyChanged("CurrentWeldingKit");
                OnPropertyChanged("WeldingKitList");
            }
        }

        private Action _addAll = null;

        public  Action AddAll
        {
            get { return (_addAll); }
            set
            {
                if (Equals(_addAll, value))
                {
                    return;
                }

                _addAll = value;
                OnPropertyChanged("AddAll");
            }
        }

        public WeldingKits()
        {
            // The += goes through the setter and combines any existing delegate with AddAllKits.
            // On a new object that delegate is null, so AddAll calls AddAllKits alone.
            AddAll += AddAllKits;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void AddAllKits()
        {
            (string Nazwa, int Sil_D, int Sil_d, int SredMin, int SredMax, int MaxCisnienie)[] ss = new (string Nazwa, int Sil_D, int Sil_d, int SredMin, int SredMax, int MaxCisnienie)[]
            {
                ("ZHCB-160", 32, 20, 40, 160, 100),
                ("ZHCB-250", 32, 20, 63, 250, 100),
                ("ZHCB-315", 32, 20, 50, 315, 100),
                ("ZHCB-400", 40, 28, 75, 400, 100),
                ("ZHCB-500", 40, 28, 200, 500, 160),
                ("ZHCB-630", 55, 40, 315, 630, 160),
                ("ZHCB-800L", 55, 40, 450, 800, 160),
                ("ZHCB-800", 75, 55, 450, 800, 160),
                ("ZHCB-1000", 100, 80, 450, 1000, 160),
                ("ZHCB-1200", 100, 80, 630, 1200, 160),
                ("ZHCB-250R", 35, 28, 63, 250, 100),
                ("ZHCB-315R", 40, 32, 50, 315, 100),
                ("ZHCB-400R", 45, 35, 75, 400, 100),
                ("ZHCB-500R", 55, 40, 200, 500, 160),
            };

            // Clearing first means repeated calls rebuild the same kits rather than appending
            // duplicates.
            WeldingKitList.Clear();
            int id = 0;

            foreach (var s in ss)
            {
                // Each tuple's fields are copied into the matching Zestaw properties. IDs run from
                // 0 in table order and are cast to byte, as is the pressure value. The calibration
                // validity is set to one year after the current time.
                Zestaw o = new Zestaw()
                {
                    ID = (byte)id++,
                    NumerFabryczny = "0",
                    Nazwa = s.Nazwa,
                    DataKalibracji = DateTime.Now,
                    DataProdukcji = DateTime.Now,
                    DataWaznosciKalibracji = DateTime.Now.AddYears(1),
                    MaksymalneCisnienie = (byte)s.MaxCisnienie,
                    SrednicaMin = s.SredMin,
                    SrednicaMax = s.SredMax,
                    Silownik = new Silownik()
                    {
                        D = s.Sil_D,
                        d = s.Sil_d,
                    }
                };

                WeldingKitList.Add(o);
            }



            // Selects the first kit. If the index was already 0, CurrentWeldingKit is still
            // notified, since the kit at that index is a new object.
            if (WeldingKitIndex == 0)
            {
                OnPropertyChanged("CurrentWeldingKit");
            }
            else
            {
                WeldingKitIndex = 0;
            }
        }
    }
}
