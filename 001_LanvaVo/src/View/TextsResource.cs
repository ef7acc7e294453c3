/*
 * Serializable model of multilingual texts for a character LCD. LangItem holds one string per
 * language, and LCDConvItem maps a Unicode character to an LCD byte code. CharDefinition is a 5x8
 * custom glyph, and CharsMap groups seven of them under a language. TextsResource aggregates all
 * four lists. LangItem.Serialize turns one item into bytes, using a language order and the
 * conversion table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaVo.View
{
    [Serializable]
    public class LangText
    {
        public string Lang { get; set; }
        public string Text { get; set; }
    }

    [Serializable]
    public class LangItem
    {
        public int ID { get; set; }

        /// <summary>
        /// Both get and set add an empty LangText on a miss, so merely reading a language adds it
        /// to Translations with a null Text.
        /// </summary>
        public string this[string langName]
        {
            get
            {
                var t = Translations.FirstOrDefault(l => l.Lang == langName);
                if (t == null)
                {
                    t = new LangText() { Lang = langName };
                    Translations.Add(t);
                }
                return t.Text;
            }
            set
            {
                var t = Translations.FirstOrDefault(l => l.Lang == langName);
                if (t == null)
                {
                    t = new LangText() { Lang = langName };
                    Translations.Add(t);
                }
                t.Text = value;
            }
        }

        public List<LangText> Translations { get; set; } = new List<LangText>();

        /// <summary>
        /// Layout is one length byte per language in Languages order, then each text's converted
        /// bytes in the same order. Languages [a,b] with "Hi" and nothing gives [2,0,'H','i']. Each
        /// length occupies one byte, so texts are expected to be at most 255 characters.
        /// </summary>
        public byte[] Serialize(List<string> Languages, List<LCDConvItem> LCDConversions)
        {
            var ms = new System.IO.MemoryStream();
            foreach (var lang in Languages)
            {
                var text = this[lang];
                var txt = !string.IsNullOrEmpty(text) ? text : "";
                ms.WriteByte((byte)txt.Length);
            }
            foreach (var lang in Languages)
            {
                var text = this[lang];
                var txt = !string.IsNullOrEmpty(text) ? text : "";
                foreach (var znak in txt)
                {
                    var conv = LCDConversions.AsParallel().FirstOrDefault(c => c.UnicodeChar == znak);
                    // A table entry wins; otherwise characters above 127 become '?' and ASCII
                    // passes through, so 'A' gives 65. Each character yields exactly one byte,
                    // which matches its length byte.
                    var lcd = conv != null ? conv.LCD : znak > 127 ? (byte)'?' : (byte)znak;
                    ms.WriteByte(lcd);
                }
            }
            return ms.ToArray();
        }
    }

    [Serializable]
    public class LCDConvItem
    {
        public ushort Unicode { get; set; }
        public byte LCD { get; set; }

        public char UnicodeChar
        {
            get { return (char)Unicode; }
            set { Unicode = (ushort)value; }
        }

    }

    [Serializable]
    public class CharDefinition
    {
        public byte Id { get; set; }
        /// <summary>
        /// 40 bits, read as eight rows of five.
        /// </summary>
        public bool[] Data { get; set; } = new bool[5 * 8];

        /// <summary>
        /// BitArray.CopyTo puts element 0 in the least significant bit, so row
        /// [true,false,false,false,true] packs to 17. The top three bits stay zero, and the result
        /// is always 8 bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            var ret = new List<byte>();
            for (int i = 0; i < 8; i++)
            {
                var bits = new System.Collections.BitArray(Data.Skip(i * 5).Take(5).ToArray());
                var bitsByte = new byte[1];
                bits.CopyTo(bitsByte, 0);
                ret.Add(bitsByte[0]);
            }
            return ret.ToArray();
        }
    }

    [Serializable]
    public class CharsMap
    {
        public string Lang { get; set; }
        public CharDefinition[] Data { get; set; }

        public CharsMap()
        {
            // Glyph Ids run from 1 to 7.
            Data = Enumerable.Range(1, 7).Select(i => new CharDefinition() { Id = (byte)i }).ToArray<CharDefinition>();
        }
    }

    [Serializable]
    public class TextsResource
    {
        public List<LangItem> Texts { get; set; }
        public List<string> Languages { get; set; }
        public List<LCDConvItem> LCDConversions { get; set; }
        public List<CharsMap> CharsMaps { get; set; }

        public TextsResource()
        {
            Texts = new List<LangItem>();
            Languages = new List<string>();
            LCDConversions = new List<LCDConvItem>();
            CharsMaps = new List<CharsMap>();
        }
    }
}
