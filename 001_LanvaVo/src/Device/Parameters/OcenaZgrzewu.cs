/*
 * Packs a weld assessment into one byte, with the main status in the low four bits and the
 * auxiliary info in the high four bits. A byte converts implicitly into the struct, Serialize
 * packs it back, and the flags and ToString read the two halves.
 */
using System;
using LanvaVo.Resources;

namespace LanvaVo.Device.Parameters
{
    public struct OcenaZgrzewu
    {
        public StatusGlowny Status { get; set; }
        public StatusPomocniczy Info { get; set; }

        /// <summary>
        /// No range check is made, so any byte converts; for example 0x23 gives Status 3 and Info
        /// 2.
        /// </summary>
        public static implicit operator OcenaZgrzewu(byte d)
        {
            OcenaZgrzewu ret = new OcenaZgrzewu();
            ret.Status = (StatusGlowny) (d & 0b1111);
            ret.Info = (StatusPomocniczy) (d >> 4);
            return ret;
        }  

        public byte Serialize()
        {
            byte retvalue = (byte) Status;
            byte info = (byte) Info;

            // The result matches the original byte only while Status fits in four bits; a larger
            // Status spills into the Info half.
            return (byte) (retvalue | (info << 4));
        }
    
        public override string ToString()
        {
            // The output is "+" when the assessment is good, otherwise "3|2", "3|-" or "-|2"
            // depending on which half is nonzero.
            if (IsOK)
                return "+";
          
            if(HasError & HasInfo)
                return String.Format("{0}|{1}", (byte)Status, (byte)Info);

            if(HasError & !HasInfo)
                return String.Format("{0}|-", (byte)Status);

            if(!HasError & HasInfo)
                return String.Format("-|{0}", (byte)Info);

            return "";
        }

        public bool IsOK
        {
            get { return (byte)Status == 0 &&  Info == StatusPomocniczy.OK; }
        }
        public bool HasError 
        {
            get { return ((byte)Status != 0); }
        }
        public bool HasInfo
        {
            get { return ((byte)Info != 0); }
        }

        public byte NumerBledu { get { return (byte) Status; } }
    }
}
