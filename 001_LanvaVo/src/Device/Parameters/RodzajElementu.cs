namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// Kat • Pozwala zainicjować zgrzewanie uciętych 
    /// zakończeń rur pod dodatkowymi kątami.
    /// </summary>
    public enum RodzajElementu
    {
        /// <summary>
        /// Prosty
        /// </summary>
        Prosty = 0,
        /// <summary>
        /// Katowy
        /// </summary>
        Katowy = 1,
        /// <summary>
        /// Trójnik T
        /// </summary>
        Trojnik_T = 2,
        /// <summary>
        /// Trójnik Y 45°
        /// </summary>
        Trojnik_Y_45 = 3,
        /// <summary>
        /// Czwórnik
        /// </summary>
        Czwornik = 4,
        /// <summary>
        /// Trójnik nierównoprzelotowy
        /// </summary>
        TrojnikNierownoprzelotowy = 5,
        /// <summary>
        /// Filtr 110
        /// </summary>
        Filtr_110 = 6,
        /// <summary>
        /// Filtr 140
        /// </summary>
        Filtr_140 = 7
    }
}
