/*
 * Plain code-and-name pair implementing ITraceabilityComponent.
 */
namespace LanvaVo.Services
{
    public class Component : ITraceabilityComponent
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
