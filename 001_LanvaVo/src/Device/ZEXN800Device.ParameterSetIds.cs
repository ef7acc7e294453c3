namespace LanvaVo.Device
{
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        #region Identyfikatory zestawu

        /// <summary>
        /// Field ids of the parameter set (ZestawSerialize / ZestawDeserialize).
        /// </summary>
        public enum PowerSourceSettings : byte
        {
            Nazwa = 1,
            NumerSzeregowy = 2,
            DataKalibracji = 3,
            DataWaznosciKalibracji = 4,
            DataProdukcji = 5,
            KorektaNapieciaRoboczego = 6,
            KorektaNatezeniaPradu = 7,
            PradZwarcia = 8,
            Model = 9,
            SledzenieSkładu = 11,
            ZapisLokalizacji = 12,
            KorektaNapieciaZasilania = 16,
            UrzadzenieChlodzace = 17,
            NumerSzeregowyFormat = 18,
            Akumulator = 19,
            KorektaTemperaturyOtoczenia = 21,
            KablePrzewodowe = 22,
            Zakres = 23,
            KorektaTemperaturyTransformatora = 24,
            GPS = 25,
            WeryfikacjaSpawnia = 26,
            ZakresTemperaturOtoczenia = 27,
            ProducentSpawarki = 28,
            UstawieniaPracySpawarki = 29
        }

        /// <summary>
        /// Field ids inside the range block (PowerSourceSettings.Zakres).
        /// </summary>
        public enum RangeSubitems : byte
        {
            Rp = 1,
            KorektaSieci = 2,
            MaksymalnyPrad = 3,
            MaksymalneNapiecie = 4,
            MinimalneNapiecie = 5
        }

        /// <summary>
        /// Field ids inside the outside temperature range block.
        /// </summary>
        public enum TemperatureRangeSubitems : byte
        {
            Minimum = 1,
            Maksimum = 2
        }

        /// <summary>
        /// Field ids inside the welder manufacturer block.
        /// </summary>
        public enum WelderManufacturerSubitems : byte
        {
            Nazwa1 = 1,
            Nazwa2 = 2,
            Adres1 = 3
        }

        /// <summary>
        /// Field ids inside the working settings block (PowerSourceSettings.UstawieniaPracySpawarki).
        /// </summary>
        public enum WorkingSettings : byte
        {
            Parametry = 1,
            WyborSpawacza = 2,
            WyborPlacuBudowy = 3,
            ZgrzewAfterKalibracji = 4,
            EdytujDate = 5,
            EdytujCzas = 6,
            WeryfikacjaSpawnia = 26,
            KomunikatPozycjonera = 27
        }

        /// <summary>
        /// Field ids of the welding modes inside WorkingSettings.Parametry.
        /// </summary>
        public enum WeldingParams : byte
        {
            Reczny = 1,
            Skaner = 2,
            KodKreskowy = 3,
            JakPoprzednio = 4
        }

        #endregion
    }
}
