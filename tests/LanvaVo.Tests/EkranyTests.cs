using System;
using System.IO;
using System.Linq;
using Ekranyv2.Controls;
using Ekranyv2.Helper;
using Xunit;

namespace LanvaVo.Tests
{
    public class EkranyTests
    {
        private static UIElement Create(string kind)
        {
            switch (kind)
            {
                case "Rectangle": return new UIRectangle();
                case "Elipse": return new UIElipse();
                case "Label": return new UILabel { FontID = 3, StringID = 0x0105, Foreground = UIColor.White, AlignH = UITextAlignH.Rigth, AlignV = UITextAlignV.Center };
                case "ScrollLabel": return new UIScrollLabel { FontID = 3 };
                case "Line": return new UILine { Border = UIColor.White, BorderWidth = 2, Fliped = true };
                case "Bitmap": return new UIBitmap();
                case "Gif": return new UIGif { ImagesID = { 0x0201, 7 } };
                case "Progress": return new UIProgressRect { Value = 55, Orintation = UIProgresOrientation.Vertical };
                case "CheckBox": return new UICheckBox { CheckID = 0x0102, Checked = true };
                default: throw new ArgumentException(kind);
            }
        }

        // Header: type, 16-bit ID low byte first, X, Y, width, height; then the element's own bytes.
        [Theory]
        [InlineData("Rectangle", "01-34-12-05-06-1E-28-01-00-01")]
        [InlineData("Elipse", "03-34-12-05-06-1E-28-01-00-01")]
        [InlineData("Label", "02-34-12-05-06-1E-28-01-00-01-03-05-01-02-01")]
        [InlineData("ScrollLabel", "09-34-12-05-06-1E-28-01-00-01-03-00-00-00-00")]
        [InlineData("Line", "05-34-12-05-06-1E-28-01-02-01")]
        [InlineData("Bitmap", "04-34-12-05-06-1E-28-FF-FF")]
        [InlineData("Gif", "06-34-12-05-06-1E-28-0A-01-02-01-02-07-00")]
        [InlineData("Progress", "07-34-12-05-06-1E-28-37-01")]
        [InlineData("CheckBox", "08-34-12-05-06-1E-28-FF-FF-02-01-01")]
        public void Serialize_WritesHeaderAndElementFields(string kind, string expected)
        {
            UIElement element = Create(kind);
            element.ID = 0x1234;
            element.Size = new Ekranyv2.Helper.Rect { X = 5, Y = 6, Width = 30, Height = 40 };

            var mem = new MemoryStream();
            element.Serialize(mem);

            Assert.Equal(expected, BitConverter.ToString(mem.ToArray()));
        }

        // X or Y above 127 becomes 127 minus the width or height; below 0 becomes 0.
        [Theory]
        [InlineData(130, 10, 20, 8, 107, 10)]
        [InlineData(10, 200, 20, 27, 10, 100)]
        [InlineData(-5, -1, 20, 8, 0, 0)]
        [InlineData(127, 127, 20, 8, 127, 127)]
        public void Serialize_ClampsPosition(int x, int y, int width, int height, byte expectedX, byte expectedY)
        {
            var element = new UIRectangle { Size = new Ekranyv2.Helper.Rect { X = x, Y = y, Width = width, Height = height } };

            var mem = new MemoryStream();
            element.Serialize(mem);
            byte[] bytes = mem.ToArray();

            Assert.Equal(new[] { expectedX, expectedY, (byte)width, (byte)height }, bytes.Skip(3).Take(4).ToArray());
        }

        [Fact]
        public void ResourceString_KeepsTextPerLanguage()
        {
            var s = new UIResourceString { ID = 1 };
            s["PL"] = "Zgrzewanie";
            s["EN"] = "Welding";
            s["PL"] = "Zgrzew";

            Assert.Equal("Zgrzew", s["PL"]);
            Assert.Equal("Welding", s["EN"]);
            Assert.Equal(new[] { "PL", "EN" }, s.Languages.Select(l => l.LangName).ToArray());
        }

        [Fact]
        public void ResourceString_ReadOfMissingLanguageAddsEmptyEntry()
        {
            var s = new UIResourceString();
            s["PL"] = "Tekst";

            Assert.Null(s["DE"]);
            Assert.Equal(2, s.Languages.Count);
            Assert.Equal("Tekst", s["PL"]);
        }
    }
}
