/*
 * Draws one bitmap resource, looked up by its ID, at the element's top-left corner, and appends
 * that ID to the binary layout after the common header. A missing or unset bitmap shows as a red
 * cross over the element bounds.
 */
using System;
using System.Windows;
using System.IO;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ekranyv2.Helper;

namespace Ekranyv2.Controls
{
    [Serializable]
    public class UIBitmap : UIElement
    {
       
        [Category("Resource")]
        public short BitmapID { get; set; }

        public override void Render(DrawingContext dc)
        {
            // A negative ID, such as the default -1, means no bitmap is chosen.
            if (BitmapID >= 0)
            {
                BitmapSource bmp = UIResourceManager.GetBitmap((ushort)BitmapID);
                // The image keeps its own pixel size. Only the element's location comes from Size,
                // so Width and Height do not scale it.
                if (bmp != null)
                    dc.DrawImage(bmp, new System.Windows.Rect(Size.ToRect.Location, new Size(bmp.PixelWidth, bmp.PixelHeight)));
                else
                {
                    dc.DrawLine(new Pen(Brushes.Red, 1), Size.ToRect.TopLeft, Size.ToRect.BottomRight);
                    dc.DrawLine(new Pen(Brushes.Red, 1), Size.ToRect.TopRight, Size.ToRect.BottomLeft);
                }
            }
            else
            {
                dc.DrawLine(new Pen(Brushes.Red, 1), Size.ToRect.TopLeft, Size.ToRect.BottomRight);
                dc.DrawLine(new Pen(Brushes.Red, 1), Size.ToRect.TopRight, Size.ToRect.BottomLeft);
            }
        }

        public UIBitmap()
        {
            BitmapID = -1;
            TypeID = 4;
        }

        public override void Serialize(MemoryStream mem)
        {
            base.Serialize(mem);
            // The unchecked cast turns -1 into 65535, so an unset ID is written as that value.
            mem.WriteUint16((ushort)BitmapID);
        }
    }
}
