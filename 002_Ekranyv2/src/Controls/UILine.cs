/*
 * Draws a straight diagonal across the element bounds with a chosen color and width. It appends
 * those settings and the direction flag to the binary layout under TypeID 5.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Ekranyv2.Controls
{
    [Serializable]
    public class UILine : UIElement
    {
        public Helper.UIColor Border { get; set; }
        public byte BorderWidth { get; set; }

        public bool Fliped { get; set; }

        public override void Render(DrawingContext dc)
        {
            Pen p = new Pen(Border == Helper.UIColor.Black ? Brushes.Black : Brushes.White, BorderWidth);
            // Unflipped, the line runs from top-left to bottom-right. Flipped, it runs from
            // top-right to bottom-left.
            if (!Fliped)
                dc.DrawLine(p, Size.ToRect.Location, Size.ToRect.BottomRight);
            else
                dc.DrawLine(p, Size.ToRect.TopRight, Size.ToRect.BottomLeft);
        }

        public UILine()
            : base()
        {
            TypeID = 5;
        }

        public override void Serialize(MemoryStream mem)
        {
            base.Serialize(mem);
            // Written after the header as color, then width, then 1 or 0 for flipped.
            mem.WriteByte((byte)Border);
            mem.WriteByte(BorderWidth);
            mem.WriteByte((byte)(Fliped ? 1 : 0));
        }
    }
}
