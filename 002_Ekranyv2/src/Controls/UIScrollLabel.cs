/*
 * Shows a label whose text scrolls left one character at a time when it is wider than the element.
 * A timer ticking every 200 ms redraws the label and advances the character offset when the last
 * render found the text too wide. Render cuts the text from that offset down to what fits.
 * UILabel's text drawing is switched off, so this class draws its own text while reusing the
 * rectangle and the binary fields.
 */
using Ekranyv2.Helper;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ekranyv2.Controls
{
    [Serializable]
    public class UIScrollLabel : UILabel
    {
        [NonSerialized]
        DispatcherTimer Timer;

        [NonSerialized]
        int Offset = 0;

        [NonSerialized]
        bool CanIncrement = false;

        [NonSerialized]
        int Pause = 4;

        public UIScrollLabel()
            : base()
        {
            // create and init timer
            Timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
            Timer.Interval = TimeSpan.FromMilliseconds(200);
            // The tick handler holds the label weakly, so a label that is no longer used can be
            // collected; the timer then stops itself.
            WeakReference self = new WeakReference(this);
            DispatcherTimer timer = Timer;
            Timer.Tick += (s, e) =>
            {
                UIScrollLabel label = self.Target as UIScrollLabel;
                if (label != null)
                    label.Timer_Tick(s, e);
                else
                    timer.Stop();
            };
            Timer.Start();
            TypeID = 9;
            DrawText = false;
        }

        public override void Render(DrawingContext dc)
        {
            // UILabel draws only its rectangle here, because DrawText is off.
            base.Render(dc);
            UIResourceFont font = UIResourceManager.GetFont(FontID);
            if (font == null)
                return;
            string txt = Text ?? string.Empty;
            if (StringID > 0)
            {
                string t = UIResourceManager.GetString(StringID);
                if (t != null)
                    txt = t;
            }

            // Wraps back to the start once the offset passes the end. Empty text resets the offset
            // to 0.
            if (Offset >= txt.Length)
                Offset = 0;
            txt = txt.Substring(Offset);

            FormattedText faStatic = new FormattedText(txt, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(new FontFamily(font.Name), font.Italic ? FontStyles.Italic : FontStyles.Normal, font.Bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal), font.Size, Foreground == UIColor.White ? Brushes.White : Brushes.Black);
            double w = faStatic.WidthIncludingTrailingWhitespace;
            faStatic.MaxTextWidth = Size.Width;
            faStatic.Trimming= TextTrimming.None;

            // The text is always drawn from the top-left corner. The alignment settings are not
            // applied here.
            Point p = new Point(Size.X, Size.Y);
            FormattedText ftext = faStatic;
            if (w > Size.Width)
            {
                // Drops characters from the end until the remainder fits within Width.
                int i = txt.Length;
                while (true)
                {
                    ftext = new FormattedText(txt.Substring(0, i), System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(new FontFamily(font.Name), font.Italic ? FontStyles.Italic : FontStyles.Normal, font.Bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal), font.Size, Foreground == UIColor.White ? Brushes.White : Brushes.Black);
                    if ((ftext.WidthIncludingTrailingWhitespace) > Size.Width)
                        i--;
                    else
                        break;
                }
                CanIncrement = true;
            }
            else
            {
                // Once the remaining tail fits, scrolling stops and the next render starts again
                // at offset 0. With 8 characters of which 5 fit, offsets 0 to 2 scroll, and offset
                // 3 shows the last 5 before the jump back.
                CanIncrement = false;
                Offset = 0;
            }
            dc.DrawText(ftext, p);

        }

        /// <summary>
        /// Offset moves only while the last render found the text too wide.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            Invalidate();
            if (CanIncrement)
                Offset++;
        }
    }
}
