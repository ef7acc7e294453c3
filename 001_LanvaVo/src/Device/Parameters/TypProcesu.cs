/*
 * Describes a process by element kind and stage. It gives a localized label, a numeric CSV form,
 * and a one-byte packing with the kind in the low four bits and the stage above them.
 */
using LanvaVo.Resources;

namespace LanvaVo.Device.Parameters
{
    public struct TypProcesu
    {
        public RodzajElementu Rodzaj { get; set; }
        public EtapProcesu Etap { get; set; }

        public override string ToString()
        {
            switch(Rodzaj) 
            {
                case RodzajElementu.Prosty:
                    return Lang.Typ_Prosty;
                case RodzajElementu.Katowy:
                    return Lang.Typ_Luk;
                case RodzajElementu.Trojnik_T:
                    // For the three branch kinds the stage is appended, and any Etap other than
                    // Etap_I shows the Etap_II label.
                    return Lang.Typ_Trojnik_T + " " + (Etap == EtapProcesu.Etap_I ? Lang.Etap_I : Lang.Etap_II);
                case RodzajElementu.Trojnik_Y_45:
                    return Lang.Typ_Trojnik_Y_45 + " " + (Etap == EtapProcesu.Etap_I ? Lang.Etap_I : Lang.Etap_II);
                case RodzajElementu.Czwornik:
                    return Lang.Typ_Czwornik + " " + (Etap == EtapProcesu.Etap_I ? Lang.Etap_I : Lang.Etap_II);
                case RodzajElementu.TrojnikNierownoprzelotowy:
                    // This kind uses a fixed literal instead of a Lang resource, so its label
                    // stays the same in every language.
                    return "Trójnik Nierównoprzelotowy";
                case RodzajElementu.Filtr_110:
                    return Lang.FILTR_110;
                case RodzajElementu.Filtr_140:
                    return Lang.FILTR_140;
                default:
                    return Lang.Typ_Inny;
            } 

        }

        public string ToCSV()
        {
            return "{" + ((int)Rodzaj).ToString() + "," + ((int)Etap).ToString() +  "}";
        }

        public byte Serialize()
        {
            byte retvalue = (byte)Rodzaj;
            byte etap = (byte)Etap;

            // A Rodzaj of 2 with an Etap of 1 gives 0x12, which is 18. Rodzaj must fit in four
            // bits, or it overlaps the stage bits.
            return (byte)(retvalue | (etap << 4));
        }
    }
}
