using LanvaVo.Services;

namespace LanvaVo.Device
{
    /// <summary>
    /// A class, so an absent item is null.
    /// </summary>
    public class TraceabilityItem
    {
        public string Code;
        public int Length;
        public TraceabilityItemStatus Status;
    }
}
