namespace LanvaVo.Device
{
    /// <summary>
    /// SDR of a pipe: outside diameter divided by wall thickness, e.g. 110 / 10 gives 11.
    /// </summary>
    public static class StandardDimensionalRatio
    {
        public static double Calculate(double dn, double en)
        {
            return dn / en;
        }
    }
}
