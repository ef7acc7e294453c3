/*
 * One serial probe setting for DeviceConnection.DiscoverDevice.
 */
namespace LanvaVo.Services
{
  public class ConnectionVariant
  {
    public ProtocolType ProtocolType { get; set; }
    public int BoundRate { get; set; }
    public SpeedType SpeedType { get; set; }
  }
}
