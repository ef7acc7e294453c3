using System.Globalization;

namespace LanvaVo.Services.Brandings
{
    /// <summary>
    /// The culture (date and time formats) a brand uses for each UI language.
    /// </summary>
    public interface IBrandCultureInfoSettings
    {
        CultureInfo GetCustomCultureInfoForUILang(string uiLang);
        string GetCurrentOrDefaultLang();
    }
}
