/*
 * Draws a check box as one of two bitmap resources, chosen by Checked, and appends both IDs and
 * the state to the binary layout. When the chosen ID is negative or its bitmap is not found, it
 * falls back to a white box with a black border. The box is crossed with an X when checked and
 * left empty when not.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Ekranyv2.Helper;
using System.Windows.Media.Imaging;

namespace Ekranyv2.Controls
{
    [Serializable]
    public class UICheckBox : UIElement
    {
         /// <summary>
         /// A negative value means unset. The constructor starts both IDs at -1.
         /// </summary>
         [Category("Resource")]
        public short UnCheckID { get; set; }

        [Category("Resource")]
        public short CheckID { get; set; }

        public bool Checked { get; set; }

        public override void Render(DrawingContext dc)
        {
            if (Checked)
            {
                if (CheckID >= 0)
                {
                    // Only the location comes from Size. The bitmap is drawn at its own pixel
                    // size.
                    BitmapSource bmp = UIResourceManager.GetBitmap((ushort)CheckID);
                    if (bmp != null)
                        dc.DrawImage(bmp, new System.Windows.Rect(Size.ToRect.Location, new Size(bmp.PixelWidth, bmp.PixelHeight)));
                    else
                    {
                        dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), Size.ToRect);
                        dc.DrawLine(new Pen(Brushes.Black, 1), Size.ToRect.TopLeft, Size.ToRect.BottomRight);
                        dc.DrawLine(new Pen(Brushes.Black, 1), Size.ToRect.TopRight, Size.ToRect.BottomLeft);
                    }
                }
                else
                {
                    dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), Size.ToRect);
                    dc.DrawLine(new Pen(Brushes.Black, 1), Size.ToRect.TopLeft, Size.ToRect.BottomRight);
                    dc.DrawLine(new Pen(Brushes.Black, 1), Size.ToRect.TopRight, Size.ToRect.BottomLeft);
                }
            }
            else
            {
                if (UnCheckID >= 0)
                {
                    BitmapSource bmp = UIResourceManager.GetBitmap((ushort)UnCheckID);
                    if (bmp != null)
                        dc.DrawImage(bmp, new System.Windows.Rect(Size.ToRect.Location, new Size(bmp.PixelWidth, bmp.PixelHeight)));
                    else
                        dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), Size.ToRect);
                }
                else
                {
                    dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), Size.ToRect);
                }

            }
        }

        public UICheckBox()
        {
            // The base constructor has already set TypeID to 0. This assignment runs after it, so
            // 8 is the value that stays.
            CheckID = UnCheckID = -1;
            TypeID = 8;
        }

        public override void Serialize(MemoryStream mem)
        {
            base.Serialize(mem);
            // After the common header come the unchecked ID, then the checked ID, then one byte
            // that is 1 for checked and 0 otherwise. An ID of -1 becomes 65535 through the ushort
            // cast.
            mem.WriteUint16((ushort)UnCheckID);
            mem.WriteUint16((ushort)CheckID);
            mem.WriteByte((byte)(Checked?1:0));
        }
    }
}
