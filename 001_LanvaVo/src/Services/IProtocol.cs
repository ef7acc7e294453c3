namespace LanvaVo.Services
{
    /// <summary>
    /// A framed transport to the device: sends one request and reads one reply.
    /// </summary>
    public interface IProtocol
    {
        bool Send(byte[] data);

        byte[] Read();
    }
}
