/*
 * Plain code-and-name pair implementing ITraceabilityCompound.
 */
namespace LanvaVo.Services
{
    public class Compound : ITraceabilityCompound
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
