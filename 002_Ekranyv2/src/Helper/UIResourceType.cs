/*
 * Tags the three resource kinds, font, string and bitmap, as bytes.
 */
namespace Ekranyv2.Helper
{
    public enum UIResourceType : byte
    {
        Font = 0,
        String = 1,
        Bitmap = 2,
    }
}
