/*
 * A plain holder of five double readings with no logic; each one defaults to zero.
 */
namespace LanvaVo.Device
{
    public class ParametryAktualne
    {
        public double Cisnienie { get; set; }
        public double TempPlyty { get; set; }
        public double TempOtoczenia { get; set; }
        public double Usieci { get; set; }
        public double Uaku { get; set; }
    }
}
