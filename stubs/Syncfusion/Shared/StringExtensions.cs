// Stand-in for Syncfusion.Windows.Shared's string extensions: IsNullOrWhiteSpace.
namespace Syncfusion.Windows.Shared
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
