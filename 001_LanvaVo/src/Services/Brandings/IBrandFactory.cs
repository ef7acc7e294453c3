namespace LanvaVo.Services.Brandings
{
    /// <summary>
    /// Makes the brand the program runs as.
    /// </summary>
    public interface IBrandFactory
    {
        IBrandType CreateBrand();
    }
}
