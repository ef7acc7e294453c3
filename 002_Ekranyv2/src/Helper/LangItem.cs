using System;

namespace Ekranyv2.Helper
{
    /// <summary>
    /// One language of a resource: its name and the text in that language.
    /// </summary>
    [Serializable]
    public class LangItem
    {
        public string LangName { get; set; }

        public string Value { get; set; }
    }
}
