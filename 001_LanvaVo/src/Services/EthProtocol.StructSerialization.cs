namespace LanvaVo.Services
{
    using LanvaVo.Converters;

    public partial class EthProtocol
    {
        /// <summary>
        /// A struct's bytes in its marshalled layout, the inverse of DeserializeValueType.
        /// </summary>
        private static byte[] SerializeValueType<T>(T data) where T : struct => StructConversion.ToBytes(data);
    }
}
