/*
 * Draws a boxed bar that fills in proportion to a value from 0 to 100. The fill grows from the
 * left when horizontal and from the bottom when vertical. The value and orientation are stored in
 * the binary layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Ekranyv2.Helper;

namespace Ekranyv2.Controls
{
    public enum UIProgresOrientation : int
    {
        Horizontal = 0,
        Vertical = 1,
    }

    [Serializable]
    public class UIProgressRect : UIElement
    {
        public byte Value { get; set; }
        public UIProgresOrientation Orintation { get; set; }

        public override void Render(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), Size.ToRect);
            System.Windows.Rect r = Size.ToRect;
            // Leaves a 2-pixel margin inside the border. If the bounds are too small to shrink,
            // the rect becomes empty and only the box is drawn.
            r.Inflate(-2, -2);
            if (r.IsEmpty)
                return;
            if (Orintation == UIProgresOrientation.Horizontal)
            {
                // Values above 100 fill completely. An inner width of 50 at value 30 gives 15
                // pixels, truncated to whole pixels.
                r.Width *= (Math.Min(Value, (byte)100)) / 100.0;
                r.Width = (int)r.Width;
            }
            else
            {
                r.Height *= (Math.Min(Value, (byte)100)) / 100.0;
                r.Height = ((int)r.Height);
                r.Y = Size.ToRect.BottomLeft.Y - 2 - r.Height;
            }
            dc.DrawRectangle(Brushes.Black,null, r);
        }

        public UIProgressRect()
        {
            TypeID = 7;
        }

        public override void Serialize(MemoryStream mem)
        {
            base.Serialize(mem);
            mem.WriteByte(Value);
            mem.WriteByte((byte)Orintation);
        }
    }
}
