/*
 * Plain pair of a language name and its text value.
 */
namespace LanvaVo.Services
{
    public class LanguageItem
    {
        public string LangName { get; set; }
        public string Value { get; set; }
    }
}
