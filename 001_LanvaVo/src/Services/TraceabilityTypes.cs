namespace LanvaVo.Services
{
    /// <summary>
    /// The three traceability codes of a weld; the value is the struct id in the binary format and the Lang key of its name.
    /// </summary>
    public enum TraceabilityElement : byte
    {
        Ksztaltka = 1,
        Element_I = 2,
        Element_II = 3
    }

    /// <summary>
    /// Whether a code was entered for the weld; stored as one byte.
    /// </summary>
    public enum TraceabilityItemStatus : byte
    {
        None = 0,
        Entered = 1
    }

    /// <summary>
    /// How digit 0 of a code gives the diameter: two table diameters, one in millimetres, one in centimetres.
    /// </summary>
    public enum TypKodowaniaSrednicy
    {
        Dwie,
        Jedna_Milimetry,
        Jedna_Centymetry
    }

    /// <summary>
    /// Digit 22 of a code.
    /// </summary>
    public enum SkladMaterialu : byte
    {
    }

    /// <summary>
    /// Digit 23 of a code.
    /// </summary>
    public enum RodzajMaterialu : byte
    {
    }

    /// <summary>
    /// Digit 24 of a code.
    /// </summary>
    public enum WskaznikPlyniecia : byte
    {
    }
}
