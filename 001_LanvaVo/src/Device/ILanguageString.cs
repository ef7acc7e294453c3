/*
 * Text that can be rendered for a language given as a string.
 */
namespace LanvaVo.Device
{
    public interface ILanguageString
    {
        string ToString(string language);
    }
}
