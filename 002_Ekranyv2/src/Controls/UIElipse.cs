/*
 * Draws the rectangle element as an ellipse that fills its bounds. It reuses UIRectangle's colors,
 * border width and binary fields under TypeID 3.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Ekranyv2.Helper;

namespace Ekranyv2.Controls
{
    [Serializable]
    public class UIElipse : UIRectangle
    {
        public UIElipse()
        {
            TypeID = 3;
        }

        public override void Render(DrawingContext dc)
        {
            Pen p = new Pen(Border == UIColor.White ? Brushes.White : Brushes.Black, BorderWidth);
            // The center is the midpoint of the bounds. The radii are half the width and half the
            // height.
            Point c = Size.ToRect.TopLeft + (Size.ToRect.BottomRight - Size.ToRect.TopLeft) / 2;
            dc.DrawEllipse(Background == UIColor.White ? Brushes.White : Brushes.Black, p, c, Size.Width/2, Size.Height/2);
        }
    }
}
