/*
 * Keeps a scalable scene of WPF elements for an LCD-sized canvas and renders it to bitmaps. The
 * Add methods build shapes, text, images and group canvases, and add them to the root Visual or to
 * a Panel. They place each element with a TranslateTransform and keep a ScaleTransform as its
 * LayoutTransform. Editing helpers then find, move, flip, scale and restack elements through those
 * same transforms. Selection, hit testing and the resize handles all convert between screen and
 * scene coordinates using the zoom held in Visual's ScaleTransform. ReadXml and WriteXml save the
 * root's children as XAML, and write image pixels separately as BinHex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Expression.Shapes;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xaml;
using System.Xml;

namespace LCDImage
{
    [Serializable]
    public partial class LCDSource : DependencyObject,IXmlSerializable
    {
        /// <summary>
        /// Backing dependency property for SelectedElement; the setter below also mirrors the value
        /// into the selectedelement field.
        /// </summary>
        public static DependencyProperty SelectedElementProperty = DependencyProperty.Register("SelectedElement", typeof(FrameworkElement), typeof(LCDSource));
        /// <summary>
        /// Root of the scene; Create sets its Transform to a ScaleTransform, and HitTest,
        /// MoveElement, SetZoom, GetBoundElement and the preview methods all cast it back to that
        /// type.
        /// </summary>
        public static DependencyProperty VisualProperty = DependencyProperty.Register("Visual", typeof(DrawingVisual), typeof(LCDSource));
        /// <summary>
        /// Full-size bitmap created at Size by Create; the two below are fixed at 128×128 pixels.
        /// </summary>
        public RenderTargetBitmap Source { get; set; }
        public RenderTargetBitmap PreviewSource { get; set; }
        public RenderTargetBitmap PreviewToDisplaySource { get; set; }
        /// <summary>
        /// Returns the value from the dependency property, not from the selectedelement field.
        /// </summary>
        public FrameworkElement SelectedElement { get { return (FrameworkElement)GetValue(SelectedElementProperty); }
            // Sets the dependency property and the field, raises SelectingElement with the new
            // value (null included, as RemoveElement does), then re-renders.
            set { SetValue(SelectedElementProperty, value); selectedelement = value;if (SelectingElement != null) { SelectingElement(selectedelement); } Render(null);
            }}
        public DrawingVisual Visual { get { return (DrawingVisual)GetValue(VisualProperty); }
            set { SetValue(VisualProperty, value); }
        }
        /// <summary>
        /// Setting Background triggers a re-render through Render(null).
        /// </summary>
        ImageSource background;
        public ImageSource Background
        {
            get { return background; }
            set { background = value; Render(null); }
        }
        DrawingVisual HelpVisual;
        public Size Size { get; set; }
        /// <summary>
        /// Mirrors the zoom; the value actually applied lives in Visual's ScaleTransform.
        /// </summary>
        double zoom = 1;
        public delegate void onrender(LCDSource lcd);
        public delegate void onselectedelement(FrameworkElement element);
        public event onrender Rendering;
        public event onselectedelement SelectingElement;
        public FrameworkElement ParentToInsert;
        FrameworkElement selectedelement;
        bool isresizing;
        /// <summary>
        /// Index into the four ResizeBound handles (0 top-left, 1 bottom-left, 2 top-right, 3
        /// bottom-right), or -1 when no handle is grabbed.
        /// </summary>
        int SelectedResizeRect = -1;
        /// <summary>
        /// Nearly transparent black (alpha 10 of 255) used as the Canvas background. Because it is
        /// a non-null brush, the empty area of a group canvas can still be hit.
        /// </summary>
        public Brush GroupBrush = new SolidColorBrush(Color.FromArgb(10, 0, 0, 0));
        public bool IsResizing
        {
            get { return isresizing; }
            // Ending a resize also drops the grabbed handle index, so the next InResizeElement
            // starts clean.
            set { isresizing = value; if (!value) { SelectedResizeRect = -1; } }
        }
        public bool IsMoving { get; set; }
        public double Zoom
        {
            get { return zoom; }
            // Goes through SetZoom with render left true, so every change redraws.
            set { zoom = value; SetZoom(zoom); }
        }
        public Point CursorPos { get; set; }
        /// <summary>
        /// Leaves the object without Visual or bitmaps; Create must run before any other member is
        /// used, as ReadXml does.
        /// </summary>
        public LCDSource()
        {

        }
        /// <summary>
        /// Resets the scene completely: it makes a new root Visual (dropping all existing
        /// children), new bitmaps, and a zoom of 1 on the root's ScaleTransform.
        /// </summary>
        public void Create(Size size)
        {
            Size = size;
            Visual = new DrawingVisual
            {
                Transform = new ScaleTransform(1, 1)
            };
            HelpVisual = new DrawingVisual();
            // Width and height are truncated to whole pixels at 96 dpi, so a Size of 128.7×64.2
            // gives a 128×64 bitmap.
            Source = new RenderTargetBitmap((int)Size.Width, (int)size.Height, 96, 96, PixelFormats.Default);
            PreviewSource = new RenderTargetBitmap(128, 128, 96, 96, PixelFormats.Default);
            PreviewToDisplaySource = new RenderTargetBitmap(128, 128, 96, 96, PixelFormats.Default);
            Render(null);
        }
        /// <summary>
        /// Performs the same setup as Create, for callers that know the size up front.
        /// </summary>
        public LCDSource(Size size)
        {
            Size = size;
            Visual = new DrawingVisual
            {
                Transform = new ScaleTransform(1, 1)
            };
            HelpVisual = new DrawingVisual();
            Source = new RenderTargetBitmap((int)Size.Width, (int)size.Height, 96, 96, PixelFormats.Default);
            PreviewSource = new RenderTargetBitmap(128, 128, 96, 96, PixelFormats.Default);
            PreviewToDisplaySource = new RenderTargetBitmap(128, 128, 96, 96, PixelFormats.Default);
            Render(null);
        }
        /// <summary>
        /// Rect gives both the box size and the top-left position. The position goes into the
        /// second transform of the RenderTransform group, where MoveElement later changes it.
        /// </summary>
        public void AddText(string text,Rect size,Visual parent = null)
        {
         
            TextBlock tb = new TextBlock();
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            tb.VerticalAlignment = VerticalAlignment.Top;
            tb.Width = size.Width;
            tb.Height = size.Height;
            // Arranges against the whole LCD area; the real placement comes from the
            // TranslateTransform, not from layout.
            tb.Arrange(new Rect(Size));
            tb.Text = text;
            tb.Margin = new Thickness(0,0,0,0);
            tb.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            tb.TextWrapping =TextWrapping.Wrap;
            // Index 0 is an identity scale and index 1 the translate; MoveElement depends on this
            // order.
            tb.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                   {
                         new ScaleTransform(1,1),
                        new TranslateTransform( (size.Left), (size.Top))
                   }
            };
            // Identity scale that Scale, FlipX and FlipY change in place.
            tb.LayoutTransform = new ScaleTransform(1, 1);
            // Only a Panel parent is honoured; any other visual, or null, puts the element on the
            // root Visual.
            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(tb);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(tb);
            }
            tb.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Adds an element built elsewhere. Unlike the other Add methods it sets no transforms, so
        /// it keeps whatever RenderTransform and LayoutTransform it already has. MoveElement, Scale
        /// and the flips then need that element to have the right transform types.
        /// </summary>
        public void AddChild(FrameworkElement elemnt, Visual parent = null)
        {
            elemnt.IsHitTestVisible = true;
            elemnt.HorizontalAlignment = HorizontalAlignment.Left;
            elemnt.VerticalAlignment = VerticalAlignment.Top;
            // Arranges against the full LCD area, as the other Add methods do.
            elemnt.Arrange(new Rect(Size));
            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(elemnt);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(elemnt);
            }
            elemnt.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Draws a closed outline in a unit square that Stretch.Fill stretches to the rect. A
        /// narrow stem runs from x 0 to 0.2 at 10–90% of the height, then widens at 0.25 to the
        /// full height out to the right edge. For a 100×40 rect the stem spans y 4 to 36 and the
        /// body x 25 to 100.
        /// </summary>
        public void AddSpecjalArrow(Rect size, Visual parent = null)
        {
            // The final true closes the figure, which draws the edge from (0, .9) back to the
            // start point.
            PathFigure pf = new PathFigure(new Point(0, .1),
                            new PathSegment[] {
                    new LineSegment(new Point(.2, .1),true),
                    new LineSegment(new Point(.25, 0),true),
                    new LineSegment(new Point(1, 0),true),
                    new LineSegment(new Point(1, 1),true),
                    new LineSegment(new Point(.25, 1),true),
                    new LineSegment(new Point(.2, .9),true),
                    new LineSegment(new Point(0, .9),true)}, true);
            Path p = new Path();
            p.Stroke = Brushes.Black;
            p.StrokeThickness = 1;
            p.Data = new PathGeometry(new PathFigure[] { pf });
            p.Width = size.Width;
            p.Height = size.Height;
            p.Stretch = Stretch.Fill;
            p.Margin = new Thickness(0);
            p.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                   {
                         new ScaleTransform(1,1),
                        new TranslateTransform( (size.Left), (size.Top))
                   }
            };
            p.HorizontalAlignment = HorizontalAlignment.Left;
            p.VerticalAlignment = VerticalAlignment.Top;
            p.Arrange(new Rect(Size));
            p.LayoutTransform = new ScaleTransform(1, 1);

            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(p);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(p);
            }
            p.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Clears the selection first when the element is selected, so SelectingElement fires with
        /// null before the element leaves the tree.
        /// </summary>
        public void RemoveElement(FrameworkElement element)
        {
            if(element==SelectedElement)
            {
                SelectedElement = null;
            }
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            // DrawingVisual derives from ContainerVisual, so this branch covers elements directly
            // under the root; the removal is always applied to the root's Children.
            if (parent is DrawingVisual || parent is ContainerVisual)
            {
                Visual.Children.Remove(element);
            }
            // Elements nested in a group canvas are removed from that canvas instead.
            if(parent is Panel)
            {
                (parent as Panel).Children.Remove(element);

            }
            Render(null);
        }
        /// <summary>
        /// The image is stretched to fill the rect whatever the source's aspect ratio.
        /// </summary>
        public void AddImage(ImageSource source,Rect size, Visual parent = null)
        {
            Image img = new Image();
            img.HorizontalAlignment = HorizontalAlignment.Left;
            img.VerticalAlignment = VerticalAlignment.Top;
            img.Width = size.Width;
            img.Height = size.Height;
            img.Arrange(new Rect(Size));
            img.Margin = new Thickness(0);
            img.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                   {
                         new ScaleTransform(1,1),
                        new TranslateTransform( (size.Left), (size.Top))
                   }
            };
            img.LayoutTransform = new ScaleTransform(1, 1);
            img.Stretch = Stretch.Fill;
            img.Source = source;
            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(img);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(img);
            }
            img.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Creates a group container. Its Panel type makes FindChildren descend into it, and lets
        /// it serve as the parent argument of the other Add methods.
        /// </summary>
        public void AddCanvas(Rect size, Visual parent = null)
        {
            Canvas img = new Canvas();
            img.HorizontalAlignment = HorizontalAlignment.Left;
            img.VerticalAlignment = VerticalAlignment.Top;
            img.Width = size.Width;
            img.Height = size.Height;
            img.Arrange(new Rect(Size));
            img.Margin = new Thickness(0);
            // A non-null background lets clicks on the group's empty area hit the canvas.
            img.Background = GroupBrush;
            img.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                   {
                         new ScaleTransform(1,1),
                        new TranslateTransform( (size.Left), (size.Top))
                   }
            };
            img.LayoutTransform = new ScaleTransform(1, 1);
            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(img);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(img);
            }
            img.UpdateLayout();
            Render(null);
        }

        /// <summary>
        /// Depth-first, parent before children. Only Panels are descended into, so the children of
        /// other visuals are not listed.
        /// </summary>
        private void FindChildren(List<Visual> children,Visual visual)
        {
            children.Add(visual);
            if (visual is Panel)
            {
              
                foreach (Visual uc in ((Panel)visual).Children)
                {
                    FindChildren(children, uc);

                }
            }
     
        }
        /// <summary>
        /// Returns every element under the root, including group canvases and their nested
        /// children, but not the root itself.
        /// </summary>
        public Visual[] AllChildren()
        {
            List<Visual> children = new List<Visual>();
            foreach (Visual uc in Visual.Children)
            {
                FindChildren(children,uc);
            }
            return children.ToArray<Visual>();
        }
        /// <summary>
        /// The unit line from (0,0) to (1,1) is stretched to the rect, so it always runs from the
        /// rect's top-left to its bottom-right. FlipX or FlipY gives the other diagonal.
        /// </summary>
        public void AddLine(Rect size, Visual parent = null)
        {
            LineGeometry line = new LineGeometry();
            line.StartPoint = new Point(0, 0);
            line.EndPoint = new Point(1, 1);
            Path p = new Path();
            p.Stroke = Brushes.Black;
            p.StrokeThickness = 1;
            p.Data = line;
            p.Width = size.Width;
            p.Height = size.Height;
            p.Stretch = Stretch.Fill;
            p.Margin = new Thickness(0);
      
            p.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                   {
                         new ScaleTransform(1,1),
                        new TranslateTransform( (size.Left), (size.Top))
                   }
            };
            p.LayoutTransform = new ScaleTransform(1, 1);
            p.HorizontalAlignment = HorizontalAlignment.Left;
            p.VerticalAlignment = VerticalAlignment.Top;
            p.Arrange(new Rect(Size));

            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(p);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(p);
            }
            p.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Creates a black-stroked, unfilled rectangle sized to the rect and positioned by its
        /// translate.
        /// </summary>
        public void AddRectangle(Rect size, Visual parent = null)
        {
            Rectangle rect = new Rectangle();
            rect.HorizontalAlignment = HorizontalAlignment.Left;
            rect.VerticalAlignment = VerticalAlignment.Top;
            rect.Width = size.Width;
            rect.Height = size.Height;
            rect.Arrange(new Rect(Size));
            rect.Margin = new Thickness(0, 0, 0, 0);
            rect.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                   {
                         new ScaleTransform(1,1),
                        new TranslateTransform( (size.Left), (size.Top))
                   }
            };
            rect.LayoutTransform = new ScaleTransform(1, 1);
            rect.Stroke = Brushes.Black;
            rect.Stretch = Stretch.Fill;
            rect.StrokeThickness = 1;
            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(rect);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(rect);
            }
            rect.UpdateLayout();
           Render(null);
        }
        /// <summary>
        /// BlockArrow and Arc come from the Expression shapes library; the arrow gets the same
        /// black stroke and fill stretch as the rectangle.
        /// </summary>
        public void AddArrow(Rect size, Visual parent = null)
        {
            BlockArrow rect = new BlockArrow();
            rect.HorizontalAlignment = HorizontalAlignment.Left;
            rect.VerticalAlignment = VerticalAlignment.Top;
            rect.Width = size.Width;
            rect.Height = size.Height;
            rect.Arrange(new Rect(Size));
            rect.Margin = new Thickness(0, 0, 0, 0);
            rect.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                   {
                         new ScaleTransform(1,1),
                        new TranslateTransform( (size.Left), (size.Top))
                   }
            };
            rect.LayoutTransform = new ScaleTransform(1, 1);
            rect.Stroke = Brushes.Black;
            rect.Stretch = Stretch.Fill;
            rect.StrokeThickness = 1;
            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(rect);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(rect);
            }
            rect.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Creates a 270-degree open arc, 3 units thick, from the default start angle. Stretch.None
        /// keeps the arc from being stretched to fit.
        /// </summary>
        public void AddArc(Rect size, Visual parent = null)
        {
            Arc rect = new Arc();
            rect.HorizontalAlignment = HorizontalAlignment.Left;
            rect.VerticalAlignment = VerticalAlignment.Top;
            rect.Width = size.Width;
            rect.Height = size.Height;
            rect.Arrange(new Rect(Size));
            rect.Margin = new Thickness(0, 0, 0, 0);
            rect.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                   {
                         new ScaleTransform(1,1),
                        new TranslateTransform( (size.Left), (size.Top))
                   }
            };
            rect.LayoutTransform = new ScaleTransform(1, 1);
            rect.Stroke = Brushes.Black;
            rect.Stretch = Stretch.None;
            rect.StrokeThickness = 1;
            // Thin band so the shape reads as a curved line.
            rect.ArcThickness = 3;
            rect.EndAngle = 270;
            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(rect);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(rect);
            }
            rect.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Built as a full 360-degree Arc, not an Ellipse, so it saves and loads as an Arc.
        /// </summary>
        public void AddEllipse(Rect size, Visual parent = null)
        {
            Arc rect = new Arc();
            rect.HorizontalAlignment = HorizontalAlignment.Left;
            rect.VerticalAlignment = VerticalAlignment.Top;
            rect.Width = size.Width;
            rect.Height = size.Height;
            rect.Arrange(new Rect(Size));
            rect.Margin = new Thickness(0, 0, 0, 0);
            rect.RenderTransform = new TransformGroup()
            {
                Children = new TransformCollection()
                   {
                         new ScaleTransform(1,1),
                        new TranslateTransform( (size.Left), (size.Top))
                   }
            };
            rect.LayoutTransform = new ScaleTransform(1, 1);
            rect.Stroke = Brushes.Black;
            rect.Stretch = Stretch.None;
            rect.StrokeThickness = 1;
            // A large band thickness relative to typical element sizes.
            rect.ArcThickness = 100;
            rect.StartAngle = 0;
            rect.EndAngle = 360;
            if (parent == null || !(parent is Panel))
            {
                Visual.Children.Add(rect);
            }
            else if (parent is Panel)
            {
                (parent as Panel).Children.Add(rect);
            }
            rect.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Tests pos against the four handle squares of the selected element and stores the first
        /// index hit. The test is in screen coordinates, since ResizeBound works from zoom-scaled
        /// bounds.
        /// </summary>
        public bool InResizeElement(Point pos)
        {
            if (SelectedElement == null) { return false; };
            // Cleared before the search so a miss leaves no stale handle from an earlier call.
            SelectedResizeRect = -1;
            var recs = ResizeBound(SelectedElement);
            for (int i = 0; i < recs.Length; i++)
            {
                if (recs[i].Contains(pos))
                {
                    SelectedResizeRect = i;
                    break;
                }
            }
            return SelectedResizeRect > -1;
        }
        /// <summary>
        /// Converts a screen point to scene coordinates and returns the deepest visual hit. A shape
        /// inside a group canvas is returned rather than the canvas, and a hit on only the root
        /// gives null.
        /// </summary>
        public FrameworkElement HitTest(Point pos)
        {
            // Dividing by the zoom undoes the root scale: at zoom 2 a click at (100, 50) is tested
            // at (50, 25).
            ScaleTransform scale = (ScaleTransform)Visual.Transform;
            pos.X /= scale.ScaleX;
            pos.Y /= scale.ScaleY;
            HitTestResult hit = VisualTreeHelper.HitTest(Visual, pos);
            // Frozen elements (IsHitTestVisible false) count as no hit.
            if(hit != null && hit.VisualHit is FrameworkElement&& !(hit.VisualHit as FrameworkElement).IsHitTestVisible)
            {
                hit = null;
            }
            if (hit != null)
            {
                // The hit visual is cast to FrameworkElement, so this requires the visuals hit to
                // be FrameworkElements.
                if (hit != null && hit.VisualHit != Visual)
                {
                    return (FrameworkElement)hit.VisualHit;
                }
            }
            return null;
        }
        /// <summary>
        /// Freezing only stops HitTest from returning the element; it still renders and can still
        /// be changed through the other methods.
        /// </summary>
        public void Freeze(FrameworkElement element)
        {
            element.IsHitTestVisible = false;
        }
        /// <summary>
        /// Casts every element from AllChildren to FrameworkElement, so every child must be one.
        /// </summary>
        public void UnFreezeAll()
        {
            foreach(FrameworkElement elem in AllChildren())
            {
                elem.IsHitTestVisible = true;
            }
        }
        /// <summary>
        /// Also freezes the group canvases, since AllChildren lists them along with their children.
        /// </summary>
        public void FreezeAll()
        {
            foreach (FrameworkElement elem in AllChildren())
            {
                elem.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// Later children draw on top, so removing the element and re-adding it at the end brings
        /// it to the front of its own parent only. If the parent is neither a DrawingVisual nor a
        /// Panel, the order does not change.
        /// </summary>
        public void MoveFront(FrameworkElement element)
        {
            if (element == null) { return; }
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            if (parent is DrawingVisual)
            {
                DrawingVisual dv = (DrawingVisual)parent;
                dv.Children.Remove(element);
                dv.Children.Add(element);
            }
            else if (parent is Panel)
            {
                Panel p = (Panel)parent;
                p.Children.Remove(element);
                p.Children.Add(element);
            }
            element.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Insert at index 0 makes the element the first child drawn, so all its siblings paint
        /// over it.
        /// </summary>
        public void MoveBack(FrameworkElement element)
        {
            if (element == null) { return; }
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            if (parent is DrawingVisual)
            {
                DrawingVisual dv = (DrawingVisual)parent;
                dv.Children.Remove(element);
                dv.Children.Insert(0,element);
            }
            else if (parent is Panel)
            {
                Panel p = (Panel)parent;
                p.Children.Remove(element);
                p.Children.Insert(0, element);
            }
            element.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Returns the element's box in screen coordinates, which is what InResizeElement compares
        /// with the cursor.
        /// </summary>
        public Rect GetBoundElement(FrameworkElement element)
        {
            // The box starts at the element's margin and uses its Width and Height.
            // TransformToVisual maps it into root coordinates, including the element's translate
            // and scale.
            Rect rect  = element.TransformToVisual(Visual).TransformBounds(new Rect(element.Margin.Left, element.Margin.Top, element.Width, element.Height));
            ScaleTransform st = (ScaleTransform)Visual.Transform;
            // Rect.Scale multiplies position and size: at zoom 2, a box at (10, 5) sized 40×20
            // becomes (20, 10) sized 80×40.
            rect.Scale(
                st.ScaleX, st.ScaleY);
            return rect;
        }
        /// <summary>
        /// Overwrites both factors in the element's LayoutTransform instead of multiplying them, so
        /// a flipped element loses its flip unless the caller passes a negative factor.
        /// </summary>
        public void Scale(FrameworkElement element, Point scale)
        {
            ScaleTransform scaleTransform = (ScaleTransform)element.LayoutTransform;
            scaleTransform.ScaleX = scale.X;
            scaleTransform.ScaleY = scale.Y;
            element.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Negates the horizontal factor, so ScaleX 1.5 becomes -1.5 and a second call restores it.
        /// </summary>
        public void FlipX(FrameworkElement element)
        {
            ((ScaleTransform)element.LayoutTransform).ScaleX *= -1;
            element.UpdateLayout();
            Render(null);
        }
        public void FlipY(FrameworkElement element)
        {
            ((ScaleTransform)element.LayoutTransform).ScaleY *= -1;
            element.UpdateLayout();
            Render(null);
        }
        /// <summary>
        /// Shifts the element by a screen-space delta. Dividing by the zoom keeps it under the
        /// cursor: a 10-pixel drag at zoom 2 moves it 5 scene units. Unlike the other edits, it
        /// does not call Render.
        /// </summary>
        public void MoveElement(Point del, FrameworkElement element)
        {
            ScaleTransform scale = (ScaleTransform)Visual.Transform;
            // Expects the TransformGroup built by the Add methods, with the TranslateTransform at
            // index 1.
            TranslateTransform translate = (TranslateTransform)((TransformGroup)element.RenderTransform).Children[1];
            translate.X += del.X / scale.ScaleX;
            translate.Y += del.Y / scale.ScaleY;
            
        }
        /// <summary>
        /// Applies the same factor to both axes. Passing render false lets a caller change the zoom
        /// without a redraw.
        /// </summary>
        public void SetZoom(double zoom, bool render = true)
        {
            ScaleTransform scale = (ScaleTransform)Visual.Transform;
            scale.ScaleX = zoom;
            scale.ScaleY = zoom;
            if (render)
            {
                Render(null);
            }
        }
        /// <summary>
        /// Builds 8×8 squares centred on the four corners of the screen-space bounds, in the order
        /// held by SelectedResizeRect.
        /// </summary>
        Rect[] ResizeBound(FrameworkElement element)
        {
            Rect rect = GetBoundElement(element);
            // The -4 offsets below are half of this 8-unit size, which centres each square on its
            // corner.
            Size rectsize = new Size(8, 8);
            return new List<Rect>
            {
                new Rect(rect.TopLeft.Translate(-4, -4), rectsize),
                new Rect(rect.BottomLeft.Translate(-4, -4), rectsize),
                new Rect(rect.TopRight.Translate(-4, -4), rectsize),
                new Rect(rect.BottomRight.Translate(-4, -4), rectsize),
            }.ToArray();
        }
        /// <summary>
        /// Renders the scene unzoomed into the given bitmap, then puts the previous zoom back.
        /// </summary>
        public void Preview(RenderTargetBitmap img)
        {

            // Only ScaleX is saved, and it is restored to both axes; this keeps the zoom uniform,
            // as SetZoom sets it.
            ScaleTransform scale = (ScaleTransform)Visual.Transform;
            double scalex = scale.ScaleX;
            scale.ScaleX = 1;
            scale.ScaleY = 1;
            // RenderOpen replaces the root's own drawing content with a white rectangle the size
            // of the LCD. The child elements are drawn over it.
            using (DrawingContext dc = Visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(Size));
            }
            img.Render(Visual);
            // Restored without a render call, so the on-screen zoom is unchanged from the caller's
            // view.
            scale.ScaleX = scalex;
               scale.ScaleY = scalex;
        }
        /// <summary>
        /// Performs the same unzoomed white-backed render as Preview, for the bitmap that goes to
        /// the display.
        /// </summary>
        public void PreviewToDisplay(RenderTargetBitmap img)
        {

            ScaleTransform scale = (ScaleTransform)Visual.Transform;
            double scalex = scale.ScaleX;
            scale.ScaleX = 1;
            scale.ScaleY = 1;
            using (DrawingContext dc = Visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(Size));
            }
            img.Render(Visual);
            scale.ScaleX = scalex;
            scale.ScaleY = scalex;
        }
        /// <summary>
        /// A null schema is the usual return for IXmlSerializable implementations that read and
        /// write by hand.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reverses WriteXml. It reads the size and zoom attributes from the current element and
        /// rebuilds the scene with Create, which replaces all existing content. It then walks the
        /// Child entries node by node, so the input must have the layout that WriteXml produces.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {

            // double.Parse uses the current culture, as ToString does in WriteXml, so a file is
            // read back under the culture it was written in.
            reader.MoveToAttribute("Size.Width");
            double w = double.Parse(reader.Value);
            reader.MoveToAttribute("Size.Height");
            double h = double.Parse(reader.Value);
            // Create must run before Zoom is set, because SetZoom casts the fresh root's
            // ScaleTransform.
            Create(new Size(w, h));
            reader.MoveToAttribute("Zoom");
            Zoom = double.Parse(reader.Value);
            // Steps from the outer element through the Children start tag toward the first Child.
            reader.Read();
            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.Read();
                // XamlServices.Load consumes one element subtree and leaves the reader after it.
                // This is where an optional Child_Data sibling would follow.
                FrameworkElement element = (FrameworkElement)XamlServices.Load(reader);
                element.Arrange(new Rect(Size));
                Visual.Children.Add(element);
                // Child_Data appears only after Image children, so the cast to Image further down
                // depends on that pairing.
                if (reader.Name == "Child_Data" && reader.NodeType == XmlNodeType.Element && reader.CanReadBinaryContent)
                {
                    int length = int.Parse(reader.GetAttribute("Length"));
                    int width = int.Parse(reader.GetAttribute("Width"));
                    int height = int.Parse(reader.GetAttribute("Height"));
                    int stride = int.Parse(reader.GetAttribute("Stride"));
                    double dpix = double.Parse(reader.GetAttribute("DpiX"));
                    double dpiy = double.Parse(reader.GetAttribute("DpiY"));
                   
                    // The buffer size comes from the saved Length attribute.
                    byte[] arry = new byte[length];
                    reader.Read();
                    reader.ReadContentAsBinHex(arry, 0, length);
                    // The pixels are read back as 1-bit BlackWhite with the saved stride and dpi,
                    // and no palette.
                    BitmapSource buffer = BitmapSource.Create(width, height, dpix, dpiy, PixelFormats.BlackWhite, null, arry, stride);
                    ((Image)element).Source = buffer;
                    reader.Read();

                }

                element.UpdateLayout();
                // Moves past the end of this Child. The loop stops when it reaches the closing
                // Children tag.
                reader.Read();
            }
            Render(null);
        }

        /// <summary>
        /// Only children of the root are written as Child entries. Elements inside a group canvas
        /// are written as part of that canvas's XAML.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Values use current-culture formatting, which ReadXml parses back the same way.
            writer.WriteAttributeString("Zoom", Zoom.ToString());
            writer.WriteAttributeString("Size.Width", Size.Width.ToString());
            writer.WriteAttributeString("Size.Height", Size.Height.ToString());
            writer.WriteStartElement("Children");
            if (Visual.Children.Count > 0)
            {       
                for (int i = 0; i < Visual.Children.Count; i++)
                {
                    writer.WriteStartElement("Child");
                    // Records the runtime type name; ReadXml does not read this attribute, since
                    // XamlServices determines the type from the XAML itself.
                    writer.WriteAttributeString("type", Visual.Children[i].GetType().ToString());
                    if(Visual.Children[i] is Image)
                    {
                        // The source is cleared while XamlWriter runs, so the XAML does not
                        // contain the image. It is restored right after, and its pixels go into
                        // Child_Data instead.
                        ImageSource img = ((Image)Visual.Children[i]).Source;
                       ((Image)Visual.Children[i]).Source = null;
                       System.Windows.Markup.XamlWriter.Save(Visual.Children[i], writer);
                        ((Image)Visual.Children[i]).Source = img;
                    }
                    else
                    {
                        System.Windows.Markup.XamlWriter.Save(Visual.Children[i], writer);
                    }
                  
                    if (Visual.Children[i] is Image)
                    {
                        // Requires the image source to be a BitmapSource.
                        WriteableBitmap buffer = new WriteableBitmap((BitmapSource)((Image)Visual.Children[i]).Source);
                        // One byte per pixel of width × height, so a 64×32 image gives 2048 bytes.
                        // Length records this count for ReadXml.
                        byte[] data = new byte[buffer.PixelHeight * buffer.PixelWidth];
                        buffer.CopyPixels(data, buffer.BackBufferStride, 0);
                        writer.WriteStartElement("Child_Data");
                        writer.WriteAttributeString("Length", data.Length.ToString());
                        writer.WriteAttributeString("Width", buffer.PixelWidth.ToString());
                        writer.WriteAttributeString("Height", buffer.PixelHeight.ToString());
                        writer.WriteAttributeString("DpiX", buffer.DpiX.ToString());
                        writer.WriteAttributeString("DpiY", buffer.DpiY.ToString());
                        writer.WriteAttributeString("Stride", buffer.BackBufferStride.ToString());
                        // A failure while encoding is shown in a message box and writing
                        // continues, so the Child_Data element is still closed.
                        try
                        {
                            writer.WriteBinHex(data, 0, data.Length);
                        }
                        catch(Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                        writer.WriteEndElement();
                      
                    }
                    writer.WriteEndElement();
                }
              
              
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Converts any bitmap to 1-bit pixels with the black-and-white palette and returns a clone
        /// of the result.
        /// </summary>
        BitmapSource ConvertToBW(BitmapSource source)
        {
            FormatConvertedBitmap buffer = new FormatConvertedBitmap();
            buffer.BeginInit();
            buffer.Source = source;
            buffer.DestinationFormat = PixelFormats.BlackWhite;
            buffer.DestinationPalette = BitmapPalettes.BlackAndWhite;
            buffer.EndInit();
            return buffer.Clone();
        }
       /// <summary>
       /// Calls Render(null), then wraps the 1-bit conversion of PreviewToDisplaySource as the
       /// single frame of a BMP encoder. The caller saves it.
       /// </summary>
       public BmpBitmapEncoder PreviewToDisplayToBmp()
        {
            Render(null);
            return new BmpBitmapEncoder
            {
                Frames = { BitmapFrame.Create(ConvertToBW(PreviewToDisplaySource)) }
            };
        }
        /// <summary>
        /// Converts again on every read, so it reflects the current contents of
        /// PreviewToDisplaySource.
        /// </summary>
        public BitmapSource PreviewToSend
        {
            get{
              return  ConvertToBW(PreviewToDisplaySource);
            }
        }
    }
}
