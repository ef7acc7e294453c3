/*
 * Draws a rectangle and then one line of text inside it, with the typeface taken from a font
 * resource and the text taken from a string resource when one is set. The protected DrawText flag
 * lets a subclass keep the rectangle drawing but take over the text. Serialize appends font,
 * string, color and alignment bytes after the rectangle's fields.
 */
using Ekranyv2.Helper;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace Ekranyv2.Controls
{
    [Serializable]
    public class UILabel : UIRectangle
    {
        public UIColor Foreground { get; set; }

        [Category("Label")]
        public string Text { get; set; }

        [Category("Resource")]
        public byte FontID { get; set; }

        [Category("Resource")]
        public ushort StringID { get; set; }

        [Category("Label")]
        public UITextAlignH AlignH { get; set; }
        [Category("Label")]
        public UITextAlignV AlignV { get; set; }

        protected bool DrawText = true;
        public UILabel()
        {
            StringID = 0;
            TypeID = 2;
        }

        public override void Render(DrawingContext dc)
        {
            // Background and border are drawn first so the text lands on top.
            base.Render(dc);

            if (!DrawText)
                return;


            UIResourceFont font = UIResourceManager.GetFont(FontID);
            // With no font resource, only the rectangle is drawn.
            if (font == null)
                return;
            string txt = Text ?? string.Empty;
            // StringID 0 means no resource is used. A string that is found replaces Text.
            if (StringID >0)
            {
                string t = UIResourceManager.GetString(StringID);
                if (t != null)
                    txt = t;
            }

            // The font looked up above supplies the typeface, style and size.
            FormattedText ftext= new FormattedText(txt, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(new FontFamily(font.Name), font.Italic ? FontStyles.Italic : FontStyles.Normal, font.Bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal), font.Size, Foreground == UIColor.White ? Brushes.White : Brushes.Black);
            Point p = new Point(Size.X, Size.Y);
            if (AlignH == UITextAlignH.Rigth)
            {
                // Right alignment anchors the text at the top-right corner, so it ends at the
                // right edge.
                p = Size.ToRect.TopRight;
                ftext.TextAlignment = TextAlignment.Right;
            }
            else if(AlignH==UITextAlignH.Center)
            {
                p = Size.ToRect.TopLeft + new Vector(Size.Width / 2, 0);
                ftext.TextAlignment = TextAlignment.Center;
            }

            // Center moves the origin down by half the spare height, truncated to whole pixels. A
            // height of 20 with 12-pixel text moves it down 4. Bottom subtracts the text height
            // plus its line height from the element height.
            if(AlignV==UITextAlignV.Center)
                p.Y += (int)(Size.Height / 2 - ftext.Height / 2);
            else if (AlignV == UITextAlignV.Bootom)
                p.Y += (int)(Size.Height - (ftext.Height+ftext.LineHeight));
            dc.DrawText(ftext, p);

        }

        public override void Serialize(MemoryStream mem)
        {
            base.Serialize(mem);
            mem.WriteByte(FontID);
            // Only the low byte of StringID is written.
            mem.WriteByte((byte)StringID);
            mem.WriteByte((byte)Foreground);
            mem.WriteByte((byte)AlignH);
            mem.WriteByte((byte)AlignV);
        }
    }
}
