namespace LanvaVo.Device
{
    /// <summary>
    /// One entry of a weld's error list: the process stage it happened in, the error code and its
    /// level. ZEXN4000 records carry no level, so the default level is ERROR.
    /// </summary>
    public class WeldError
    {
        public ProcessStage Stage { get; set; }
        public ProcessError Error { get; set; }
        public ErrorLevel Level { get; set; }
    }

    /// <summary>
    /// Welding process stage, a 16-bit code on the wire.
    /// </summary>
    public enum ProcessStage : ushort
    {
    }

    /// <summary>
    /// Welding process error, a one-byte code on the wire.
    /// </summary>
    public enum ProcessError : byte
    {
    }

    public enum ErrorLevel
    {
        ERROR = 0
    }
}
