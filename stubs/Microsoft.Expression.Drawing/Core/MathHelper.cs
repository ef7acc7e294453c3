// Stand-in for the Blend SDK's Microsoft.Expression.Drawing.Core namespace (Device/ZEXN4000Device.WeldInterfaceAndEnums.cs imports it; none of its members are called).
namespace Microsoft.Expression.Drawing.Core
{
    public static class MathHelper
    {
    }
}
