using LanvaVo.Services;

namespace LanvaVo.Device
{
    /// <summary>
    /// A struct, so assignment copies it. Changing a copy does not update the original.
    /// </summary>
    public struct TraceabilityItem
    {
        public string Code;
        public int Length;
        public TraceabilityItemStatus Status;
    }
}
