/*
 * Stores a string resource's values for each language, looked up by language name through the
 * indexer.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ekranyv2.Helper
{
    [Serializable]
    public class UIResourceString
    {
        public ushort ID { get; set; }

        public List<string> Texts { get; set; }

        public List<LangItem> Languages { get; set; }

        /// <summary>
        /// Both the getter and the setter add an entry when the name is missing, so even reading a
        /// new language grows Languages. Names match by exact, case-sensitive equality.
        /// </summary>
        public string this[string langName]
        {
            get
            {
                LangItem item = Languages.FirstOrDefault(l => l.LangName == langName);
                if (item == null)
                {
                    item = new LangItem() { LangName = langName };
                    Languages.Add(item);
                }
                return item.Value;
            }
            set
            {
                LangItem item = Languages.FirstOrDefault(l => l.LangName == langName);
                if (item == null)
                {
                    item = new LangItem() { LangName = langName };
                    Languages.Add(item);
                }
                item.Value = value;
            }
        }

        public UIResourceString()
        {
            Languages = new List<LangItem>();
        }
    }
}
