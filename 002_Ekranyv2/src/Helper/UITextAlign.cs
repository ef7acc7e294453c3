/*
 * Byte-sized horizontal and vertical text alignment values used by the labels.
 */
namespace Ekranyv2.Helper
{
    public enum UITextAlignH : byte
    {
        Left = 0,
        Center = 1,
        Rigth = 2,
    }

    public enum UITextAlignV : byte
    {
        Top = 0,
        Center = 1,
        Bootom = 2,
    }
}
