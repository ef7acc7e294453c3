/*
 * Draws a filled rectangle over the element bounds in black or white, with a border of the chosen
 * color and width. It appends those three settings to the binary layout after the common header.
 */
using Ekranyv2.Helper;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel.Design;

namespace Ekranyv2.Controls
{
    [Serializable]
    public class UIRectangle : UIElement
    {
        public UIColor Background{ get; set; }
        public UIColor Border { get; set; }
        public byte BorderWidth { get; set; }
        public override void Render(DrawingContext dc)
        {
            Pen p= new Pen(Border == UIColor.White ? Brushes.White : Brushes.Black, BorderWidth);
            dc.DrawRectangle(Background == UIColor.White ? Brushes.White : Brushes.Black, p, Size.ToRect);
        }

        public UIRectangle()
        {
            // New rectangles start white with a black 1-pixel border. Subclasses such as UILabel
            // inherit these defaults.
            Background = UIColor.White;
            Border = UIColor.Black;
            BorderWidth = 1;
            TypeID = 1;
        }

        public override void Serialize(MemoryStream mem)
        {
            base.Serialize(mem);
            mem.WriteByte((byte)Background);
            mem.WriteByte((byte)Border);
            mem.WriteByte(BorderWidth);
        }
    }
}
