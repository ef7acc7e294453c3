namespace LanvaVo.Services
{
    /// <summary>
    /// Field type of the tagged binary format; sent as one byte before the field id.
    /// </summary>
    public enum DataType : byte
    {
        U8 = 0,
        U16 = 1,
        U32 = 2,
        S8 = 3,
        S16 = 4,
        S32 = 5,
        BOOL = 6,
        DOUBLE = 7,
        STRING_ACSI = 12,
        STRING_UNICODE = 9,
        DOUBLE_PC = 10,
        ARRAY = 11,
        STRUCT = 8
    }

    /// <summary>
    /// The two bytes that open every field: its type and its id.
    /// </summary>
    public class DataHeader
    {
        public DataType Type { get; set; }

        public byte ID { get; set; }
    }
}
