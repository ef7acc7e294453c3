/*
 * Holds a single Nazwa string; Zestaw keeps a collection of these.
 */
namespace LanvaVo.Device
{
    public class Podzespol
    {
        public string Nazwa { get; set; }
    }
}
