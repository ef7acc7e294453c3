/*
 * Maps UI language codes to the CultureInfo a brand should use, with a fallback entry stored under
 * an empty key. A lookup tries an exact key, then a case-insensitive containment match in either
 * direction, then the fallback, and throws if none of these apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanvaVo.Services.Brandings
{
    public class StandardBrandCultureInfoSettings : IBrandCultureInfoSettings
    {
        private Dictionary<string, CultureInfo> _customCultureInfo = new Dictionary<string, CultureInfo>();

        public void AddCustomCultureInfoForLang(string uiLang, CultureInfo cultureInfo)
        {
            // Dictionary.Add throws on a duplicate key, so each language, and the fallback, can be
            // registered only once.
            _customCultureInfo.Add(uiLang, cultureInfo);
        }

        public void AddCustomCultureInfoForAllOtherLang(CultureInfo cultureInfo)
        {
            _customCultureInfo.Add("", cultureInfo);
        }

        public CultureInfo GetCustomCultureInfoForUILang(string uiLang)
        {
            if (_customCultureInfo.TryGetValue(uiLang, out CultureInfo result))
            {
                return result;
            }

            //'expression A contains expression B'
            var res = _customCultureInfo.Where(x => !string.IsNullOrEmpty(x.Key)).FirstOrDefault(x => uiLang.ToLower().Contains(x.Key.ToLower()) || x.Key.ToLower().Contains(uiLang.ToLower()));
            // FirstOrDefault yields a pair with null key and value when nothing matches, which
            // this comparison detects; for example, "en-US" matches key "en" because "en-us"
            // contains "en".
            if (!res.Equals(default(KeyValuePair<string, CultureInfo>)))
            {
                return res.Value;
            }

            if (_customCultureInfo.TryGetValue("", out CultureInfo fallback))
            {
                return fallback;
            }

            throw new NotImplementedException("brak języka");
        }

        public string GetCurrentOrDefaultLang()
        {
            // Resolves the language saved in application settings and returns the IETF tag of its
            // culture, e.g. "en" with the Ixnoro culture settings.
            return GetCustomCultureInfoForUILang(Properties.Settings.Default.Language).IetfLanguageTag;
        }
    }
}
