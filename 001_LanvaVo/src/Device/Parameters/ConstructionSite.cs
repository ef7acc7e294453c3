/*
 * Defines a construction-site record that writes its two strings into a BinarySerializer struct
 * and reads them back from a SerializableStruct by the same field ids. It also defines a list of
 * such records that seeds five placeholder entries and keeps a pair of nullable flags. The list's
 * SelectionMode is not stored: ParamSelectionMode computes it from the two flags, and setting it
 * is turned back into the flags. The flags are therefore the only selection state, and every
 * change to them re-announces SelectionMode and SelectionModeList.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using LanvaVo.Annotations;
using LanvaVo.Services;

namespace LanvaVo.Device.Parameters
{
    public class ConstructionSite : IConstructionSite
    {
        public string Code { get; set; }
        
        public string Name { get; set; }

        /// <summary>
        /// Field ids 1 and 2 must match the ids read in Deserialize. The calling thread sleeps
        /// after each string, so with the default of 50 the call blocks for about 100 ms.
        /// </summary>
        public void Serialize(BinarySerializer ser, byte id = 0, int sleep = 50)
        {
            ser.WriteBeginStruct(id);
            ser.WriteDataStringUNICODE(1, Code);
            System.Threading.Thread.Sleep(sleep);
            ser.WriteDataStringUNICODE(2, Name);
            System.Threading.Thread.Sleep(sleep);
            ser.WriteEndData();
        }

        public void Deserialize(SerializableStruct data)
        {
            Code = data.GetData<string>((byte)1);
            Name = data.GetData<string>((byte)2);
        }


        public override string ToString()
        {
            return "{" + Code + "," + Name + "}";
        }
    }


    public class LimitedConstructionSiteList : LimitedCollection<IConstructionSite>, IConstructionSites
    {
        public LimitedConstructionSiteList() : base(true)
        {
        }

        public override void InitializeList(int count = 5)
        {
            // Codes are zero-padded to two digits by {0:00}, so i = 3 gives "BUD.03" and "Budowa
            // 3".
            for (int i = 1; i <= 5; ++i)
            {
                Add(new ConstructionSite()
                {
                    Code = String.Format("BUD.{0:00}", i),
                    Name = String.Format("Budowa {0}", i)
                });
            }
        }


        private bool? _constructionSiteSelection;
        public bool? ConstructionSiteSelection
        {
            get { return (_constructionSiteSelection); }
            set
            {
                if (Equals(_constructionSiteSelection, value)) return;

                _constructionSiteSelection = value;
                OnPropertyChanged(PropertyNames.SelectionMode);
                OnPropertyChanged(PropertyNames.SelectionModeList);
                OnPropertyChanged(PropertyNames.ConstructionSiteSelection);
            }
        }


        private bool? _constructionSiteBadge;
        public bool? ConstructionSiteBadge
        {
            get { return (_constructionSiteBadge); }
            set
            {
                if (Equals(_constructionSiteBadge, value)) return;

                _constructionSiteBadge = value;
                OnPropertyChanged(PropertyNames.SelectionMode);
                OnPropertyChanged(PropertyNames.SelectionModeList);
                OnPropertyChanged(PropertyNames.ConstructionSiteBadge);
            }
        }

        public int? SelectionMode
        {
            get { return (ParamSelectionMode.GetSelectionMode(ConstructionSiteSelection, ConstructionSiteBadge)); }
            set
            {
                // A null value is passed on as 0. The flags are copied into locals because
                // properties can't be passed by ref. They are then written back through their
                // setters so that each raises its own notifications.
                if (Equals(SelectionMode, value)) return;

                bool? a = ConstructionSiteSelection;
                bool? b = ConstructionSiteBadge;

                ParamSelectionMode.SetSelectionMode(value ?? 0, ref a, ref b);

                ConstructionSiteSelection = a;
                ConstructionSiteBadge = b;

                OnPropertyChanged(PropertyNames.SelectionMode);
            }
        }

        public Dictionary<int, string> SelectionModeList
        {
            get { return (ParamSelectionMode.GetSelectionModeList(ConstructionSiteSelection, ConstructionSiteBadge)); }
        }
    }
}
