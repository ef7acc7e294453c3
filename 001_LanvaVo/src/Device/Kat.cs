/*
 * Wraps a single double Value, set by the constructor or left at zero.
 */
namespace LanvaVo.Device
{
    public class Kat
    {
        public double Value { get; set; }

        public Kat(double kat)
        {
            this.Value = kat;
        }

        public Kat()
        {
            this.Value = 0;
        }
    }
}
