using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using LCDImage;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;

namespace LanvaVo.View
{
    /// <summary>
    /// Editor of the device's 128x128 LCD screen drawn by LCDSource: the tool bar adds, orders,
    /// flips and removes elements, zooms, opens and saves the XML form and exports the BMP; the
    /// mouse selects, moves and resizes elements on the image.
    /// </summary>
    public partial class EkranyLCD : UserControl, IViewPage, IModule
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _aggregator;
        private readonly LCDSource _lcd;

        /// <summary>
        /// Where a new element is placed on the screen; it is moved and resized with the mouse.
        /// </summary>
        private static readonly Rect DefaultRect = new Rect(10, 10, 40, 20);

        public string Title => Lang.LCDScreens;

        public EkranyLCD(IRegionManager regionManager, IEventAggregator aggregator)
        {
            InitializeComponent();
            _regionManager = regionManager;
            _aggregator = aggregator;

            // Each render makes a new Source bitmap, so the image is pointed at it every time.
            _lcd = new LCDSource();
            _lcd.Rendering += lcd => lcdImage.Source = lcd.Source;
            _lcd.Create(new Size(128, 128));
        }

        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion("main", typeof(EkranyLCD));
            _aggregator.GetEvent<AccessControlEvent>().Subscribe(AccessControlChange, true);
        }

        public void OnActivate()
        {
        }

        public void OnDeactivate()
        {
        }

        private void AccessControlChange(AccessControl ac)
        {
            // The page has no vendor role of its own: it follows service mode (the Service role or
            // the vendor role Service Mode), under which MainWindow loads it. This module instance
            // is not the view (the region builds its own), so the view is looked up in the region
            // and added or removed so that it matches.
            var visible = ac.ServiceMode;
            var page = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType().Name == "EkranyLCD");
            if (visible && page == null)
                _regionManager.RegisterViewWithRegion("main", typeof(EkranyLCD));
            if (!visible && page != null)
                _regionManager.Regions["main"].Remove(page);
        }

        /// <summary>
        /// Positions are in the image's pixels, that is screen pixels times the zoom, as LCDSource
        /// takes them. A press on a handle of the selected element starts a resize; elsewhere it
        /// selects the element under the cursor (or none) and starts moving it.
        /// </summary>
        private void LcdImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(lcdImage);
            if (_lcd.InResizeElement(pos))
            {
                _lcd.IsResizing = true;
            }
            else
            {
                _lcd.SelectedElement = _lcd.HitTest(pos);
                _lcd.IsMoving = _lcd.SelectedElement != null;
            }
            _lcd.CursorPos = pos;
            lcdImage.CaptureMouse();
        }

        /// <summary>
        /// A resize sets the element's scale so that its bound grows by the mouse's move, whichever
        /// handle was taken; a step that would leave it under one pixel is skipped.
        /// </summary>
        private void LcdImage_MouseMove(object sender, MouseEventArgs e)
        {
            var pos = e.GetPosition(lcdImage);
            var delta = pos - _lcd.CursorPos;
            if (_lcd.IsMoving)
            {
                _lcd.MoveElement((Point)delta, _lcd.SelectedElement);
                _lcd.Render(null);
            }
            else if (_lcd.IsResizing)
            {
                var bound = _lcd.GetBoundElement(_lcd.SelectedElement);
                var scale = (ScaleTransform)_lcd.SelectedElement.LayoutTransform;
                if (bound.Width + delta.X >= 1 && bound.Height + delta.Y >= 1)
                    _lcd.Scale(_lcd.SelectedElement, new Point(scale.ScaleX * (bound.Width + delta.X) / bound.Width, scale.ScaleY * (bound.Height + delta.Y) / bound.Height));
            }
            _lcd.CursorPos = pos;
        }

        private void LcdImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _lcd.IsMoving = false;
            _lcd.IsResizing = false;
            lcdImage.ReleaseMouseCapture();
        }

        /// <summary>
        /// ReadXml expects the reader on the root element that WriteXml's attributes were written
        /// to (see Save_Click). The selection is cleared first: ReadXml builds a new screen.
        /// </summary>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "XML|*.xml";
            if (dlg.ShowDialog() == true)
            {
                _lcd.SelectedElement = null;
                using (var reader = XmlReader.Create(dlg.FileName))
                {
                    reader.MoveToContent();
                    _lcd.ReadXml(reader);
                }
            }
        }

        /// <summary>
        /// WriteXml writes attributes and children into an open element, so the root is written
        /// here. No indenting: ReadXml steps through the nodes one by one.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "XML|*.xml";
            if (dlg.ShowDialog() == true)
            {
                using (var writer = XmlWriter.Create(dlg.FileName))
                {
                    writer.WriteStartElement("LCDSource");
                    _lcd.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }

        private void ExportBmp_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "BMP|*.bmp";
            if (dlg.ShowDialog() == true)
            {
                using (var stream = File.Create(dlg.FileName))
                {
                    _lcd.PreviewToDisplayToBmp().Save(stream);
                }
            }
        }

        // New elements go into the selected element when it is a canvas; the Add methods put them
        // on the screen itself for any other parent.
        private void AddText_Click(object sender, RoutedEventArgs e)
        {
            _lcd.AddText(textBox.Text, DefaultRect, _lcd.SelectedElement);
        }

        private void AddLine_Click(object sender, RoutedEventArgs e)
        {
            _lcd.AddLine(DefaultRect, _lcd.SelectedElement);
        }

        private void AddRectangle_Click(object sender, RoutedEventArgs e)
        {
            _lcd.AddRectangle(DefaultRect, _lcd.SelectedElement);
        }

        private void AddArrow_Click(object sender, RoutedEventArgs e)
        {
            _lcd.AddArrow(DefaultRect, _lcd.SelectedElement);
        }

        private void AddArc_Click(object sender, RoutedEventArgs e)
        {
            _lcd.AddArc(DefaultRect, _lcd.SelectedElement);
        }

        private void AddEllipse_Click(object sender, RoutedEventArgs e)
        {
            _lcd.AddEllipse(DefaultRect, _lcd.SelectedElement);
        }

        private void AddSpecjalArrow_Click(object sender, RoutedEventArgs e)
        {
            _lcd.AddSpecjalArrow(DefaultRect, _lcd.SelectedElement);
        }

        private void AddCanvas_Click(object sender, RoutedEventArgs e)
        {
            _lcd.AddCanvas(DefaultRect, _lcd.SelectedElement);
        }

        /// <summary>
        /// The picture is made black and white, as WriteXml stores and ReadXml restores an image's
        /// pixels (one bit each). It goes on the screen itself: WriteXml stores the pixels only of
        /// the screen's own images.
        /// </summary>
        private void AddImage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Images|*.bmp;*.png;*.jpg;*.gif";
            if (dlg.ShowDialog() == true)
            {
                var image = new FormatConvertedBitmap(new BitmapImage(new Uri(dlg.FileName)), PixelFormats.BlackWhite, BitmapPalettes.BlackAndWhite, 0);
                _lcd.AddImage(image, DefaultRect);
            }
        }

        private void MoveFront_Click(object sender, RoutedEventArgs e)
        {
            _lcd.MoveFront(_lcd.SelectedElement);
        }

        private void MoveBack_Click(object sender, RoutedEventArgs e)
        {
            _lcd.MoveBack(_lcd.SelectedElement);
        }

        private void FlipX_Click(object sender, RoutedEventArgs e)
        {
            if (_lcd.SelectedElement != null)
                _lcd.FlipX(_lcd.SelectedElement);
        }

        private void FlipY_Click(object sender, RoutedEventArgs e)
        {
            if (_lcd.SelectedElement != null)
                _lcd.FlipY(_lcd.SelectedElement);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (_lcd.SelectedElement != null)
                _lcd.RemoveElement(_lcd.SelectedElement);
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            _lcd.Zoom += 1;
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (_lcd.Zoom > 1)
                _lcd.Zoom -= 1;
        }
    }
}
