/*
 * Prism pub-sub event whose subscribers receive an IDevice payload.
 */
namespace LanvaVo.Services
{
    using Prism.Events;
    using LanvaVo.Device;

    public class DeviceInitializedEvent : PubSubEvent<IDevice> { }
}
