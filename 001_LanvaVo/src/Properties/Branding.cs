using LanvaVo.Services.Brandings;

namespace LanvaVo.Properties
{
    /// <summary>
    /// The brand the program runs as, made once by the BrandFactory; read before the container
    /// exists (module catalog, device recognition).
    /// </summary>
    public static class Branding
    {
        public static IBrandType Current { get; } = new BrandFactory().CreateBrand();
    }
}
