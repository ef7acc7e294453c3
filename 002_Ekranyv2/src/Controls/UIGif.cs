/*
 * Animates a list of bitmap resources by cycling an index on a dispatcher timer and redrawing the
 * current frame. The constructor starts the timer, and it keeps firing while the object exists.
 * When AutoStart is set, each tick advances the frame; otherwise the tick holds frame 0 and polls
 * once a second. Serialize appends the timing, the start flag and the frame IDs after the common
 * header.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Ekranyv2.Helper;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Ekranyv2.Controls
{
    [Serializable]
    public class UIGif : UIElement
    {
        /// <summary>
        /// Starts at -1, so Render shows the red cross until the first tick.
        /// </summary>
        sbyte CurrentIdx = -1;
        [Category("Resource")]
        public List<ushort> ImagesID { get; set; }
        /// <summary>
        /// Frame time in tenths of a second. The default of 10 gives a 1000 ms interval.
        /// </summary>
        public byte Time { get; set; }
        public bool AutoStart { get; set; }

        [NonSerialized]
        DispatcherTimer Timer;

        public UIGif()
        {
            Time = 10;
            ImagesID = new List<ushort>();
            // create and init timer
            Timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
            Timer.Interval = TimeSpan.FromMilliseconds(Time*100);
            Timer.Tick += Timer_Tick;
            Timer.Start();
            TypeID = 6;
            AutoStart = true;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (ImagesID.Count > 0)
            {
                if (AutoStart)
                {
                    // Wraps to the first frame after the last one. With 3 images the index runs 0,
                    // 1, 2, 0.
                    if (++CurrentIdx >= ImagesID.Count)
                        CurrentIdx = 0;
                    Invalidate();
                    // The interval is read again on every tick, so a changed Time takes effect
                    // from the next tick on.
                    Timer.Interval = TimeSpan.FromMilliseconds(Time*100);
                }
                else
                {
                    if (ImagesID.Count > 0)
                    {
                        CurrentIdx = 0;
                        Invalidate();
                        Timer.Interval = TimeSpan.FromMilliseconds(1000);
                    }
                }
            }
        }

        public override void Render(DrawingContext dc)
        {
            if (CurrentIdx >= 0 && ImagesID.Count > 0 && CurrentIdx < ImagesID.Count)
            {
                BitmapSource bmp = UIResourceManager.GetBitmap(ImagesID[CurrentIdx]);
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

        public override void Serialize(MemoryStream mem)
        {
            base.Serialize(mem);
            mem.WriteByte(Time);
            mem.WriteByte((byte)(AutoStart ? 1 : 0));
            // The frame count is written as one byte, followed by each ID.
            mem.WriteByte((byte)ImagesID.Count);
            foreach (var id in ImagesID)
                mem.WriteUint16(id);
        }
    }
}
