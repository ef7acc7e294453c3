namespace LanvaVo.Device
{
    /// <summary>
    /// Tags of the fields inside one traceability element struct.
    /// </summary>
    public enum TraceabilityDataID : byte
    {
        Kod = 1,
        Dlugosc = 2,
        Status = 3
    }
}
