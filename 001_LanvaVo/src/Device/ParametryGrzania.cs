namespace LanvaVo.Device
{
    /// <summary>
    /// Tags of the weather and protection flags on the wire; there is no tag 2.
    /// </summary>
    public enum ParametryGrzania : byte
    {
        Slonce = 1,
        SniegDeszcz = 3,
        Wiatr = 4,
        Parasol = 5,
        Namiot = 6,
        Ogrzewanie = 7
    }
}
