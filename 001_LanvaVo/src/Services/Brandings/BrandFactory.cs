/*
 * Always returns the brand made by the Privotec builder, and no input chooses among the other
 * brands.
 */
using System.Windows;
using LanvaVo.Device.Parameters;
using LanvaVo.Services.Brandings.Brands;
using LanvaVo.Services.Brandings.BrandBuilders;

namespace LanvaVo.Services.Brandings
{
    public class BrandFactory : IBrandFactory
    {
        public IBrandType CreateBrand()
        {
            return new PrivotecBrandBuilder().Build();
        }
    }
}
