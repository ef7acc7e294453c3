namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// Status zgrzewu - w skrócie informuje o przyczynie.
    /// <see cref="StatusGlowny"/>
    /// </summary>
    public enum StatusPomocniczy : byte
    {
        /// <summary>
        /// 0 means no cause is recorded. The values are fixed bytes and must not be renumbered.
        /// </summary>
        OK = 0,
        BrakPlyty = 1,
        BrakZasilaniaSieci = 2,
        PrzerwaniePrzezUzytkownika = 3,
        WysCisFrez = 4,
        WysCisMin = 5,
        

    }
}
