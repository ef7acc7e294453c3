using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LCDImage
{
    public partial class LCDSource
    {
        /// <summary>
        /// Draws the screen into Source at the zoomed size: the background, the elements, then the
        /// frame and resize handles of the selected element. Refreshes both 128x128 previews
        /// (elements on white, without the background) and raises Rendering. The argument is not
        /// used.
        /// </summary>
        public void Render(object state)
        {
            ScaleTransform scale = (ScaleTransform)Visual.Transform;
            Source = new RenderTargetBitmap((int)(Size.Width * scale.ScaleX), (int)(Size.Height * scale.ScaleY), 96, 96, PixelFormats.Default);
            using (DrawingContext dc = Visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(Size));
                if (Background != null)
                    dc.DrawImage(Background, new Rect(Size));
            }
            Source.Render(Visual);

            using (DrawingContext dc = HelpVisual.RenderOpen())
            {
                if (SelectedElement != null)
                {
                    Pen pen = new Pen(Brushes.Blue, 1);
                    dc.DrawRectangle(null, pen, GetBoundElement(SelectedElement));
                    foreach (Rect r in ResizeBound(SelectedElement))
                        dc.DrawRectangle(Brushes.White, pen, r);
                }
            }
            Source.Render(HelpVisual);

            Preview(PreviewSource);
            PreviewToDisplay(PreviewToDisplaySource);
            Rendering?.Invoke(this);
        }
    }
}
