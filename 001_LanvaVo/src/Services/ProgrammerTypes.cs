namespace LanvaVo.Services
{
    /// <summary>
    /// Kind of programmer tool: Atmel atprogram, avrdude with USBasp, ST-LINK, the device's own USB boot loader, the maker's programmer.
    /// </summary>
    public enum ToolType
    {
        AVR,
        ASP,
        SWD,
        USB,
        Torlenia
    }

    /// <summary>
    /// Kind of message a programmer publishes.
    /// </summary>
    public enum ProgrammerMessageType
    {
        Debug,
        Log,
        Error,
        Status,
        Busy
    }
}
