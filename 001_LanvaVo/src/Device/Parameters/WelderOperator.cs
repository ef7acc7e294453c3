/*
 * Defines an operator record that writes its code and name into a BinarySerializer struct and
 * reads them back by the same field ids. It also defines a list of such records that seeds
 * numbered placeholder operators. The list keeps two nullable flags as its only selection state,
 * and ParamSelectionMode computes SelectionMode and SelectionModeList from them. Setting
 * SelectionMode is turned back into the flags, whose setters re-announce both derived values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using LanvaVo.Annotations;
using LanvaVo.Services;

namespace LanvaVo.Device.Parameters
{
    public class WelderOperator : IWelderOperator
    {
        public string Code { get; set; }

        /// <summary>
        /// These XmlAttribute markers make XmlSerializer write Name and Haslo as the attributes N
        /// and H. Code has no marker, so it is written as an element.
        /// </summary>
        [XmlAttribute("N")]
        public string Name { get; set; }

        [XmlAttribute("H")]
        public string Haslo { get; set; }

        /// <summary>
        /// Writes Code and Name as field ids 1 and 2, which Deserialize reads back. The thread
        /// sleeps after each string, about 100 ms in all with the default.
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


    public class LimitedWelderOperatorList : LimitedCollection<IWelderOperator>, IWelderOperators
    {
        public LimitedWelderOperatorList() : base(true)
        {
        }

        public override void InitializeList(int count = 5)
        {
            // Creates count operators numbered from 1, with the number zero-padded to two digits.
            // A count of 3 gives "OPER.01" to "OPER.03", and a count of 0 or less adds none.
            for (int i = 1; i <= count; ++i)
            {
                Add(new WelderOperator()
                {
                    Code = String.Format("OPER.{0:00}", i),
                    Name = String.Format("Operator {0}", i)
                });
            }
        }


        private bool? _operatorSelection;
        public bool? OperatorSelection
        {
            get { return (_operatorSelection); }
            set
            {
                if (Equals(_operatorSelection, value)) return;

                _operatorSelection = value;
                OnPropertyChanged(PropertyNames.SelectionMode);
                OnPropertyChanged(PropertyNames.SelectionModeList);
                OnPropertyChanged(PropertyNames.OperatorSelection);
            }
        }


        private bool? _operatorBadge;
        public bool? OperatorBadge
        {
            get { return (_operatorBadge); }
            set
            {
                if (Equals(_operatorBadge, value)) return;

                _operatorBadge = value;
                OnPropertyChanged(PropertyNames.SelectionMode);
                OnPropertyChanged(PropertyNames.SelectionModeList);
                OnPropertyChanged(PropertyNames.OperatorBadge);
            }
        }


        public int? SelectionMode
        {
            get { return (ParamSelectionMode.GetSelectionMode(OperatorSelection, OperatorBadge)); }
            set
            {
                // A null mode is passed on as 0. The flags go through locals because properties
                // can't be passed by ref. They are written back through their setters so that each
                // raises its notifications.
                if (Equals(SelectionMode, value)) return;

                bool? a = OperatorSelection;
                bool? b = OperatorBadge;

                ParamSelectionMode.SetSelectionMode(value ?? 0, ref a, ref b);

                OperatorSelection = a;
                OperatorBadge = b;

                OnPropertyChanged(PropertyNames.SelectionMode);
            }
        }

        public Dictionary<int, string> SelectionModeList
        {
            get { return (ParamSelectionMode.GetSelectionModeList(OperatorSelection, OperatorBadge)); }
        }

    }
}
