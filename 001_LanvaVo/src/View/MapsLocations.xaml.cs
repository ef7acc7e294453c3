using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using Microsoft.Practices.ObjectBuilder2;
using LanvaVo.Device;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace LanvaVo.View
{
    /// <summary>
    /// Interaction logic for MapsLocations.xaml
    /// </summary>
    public partial class MapsLocations : UserControl, IViewChild
    {
        /// <summary>
        /// Pins to show, in the order the polyline joins them; a single entry is shown as one
        /// expanded pin with no line.
        /// </summary>
        private IList<PinInfo> _pinInfoList;
        /// <summary>
        /// Count of map view changes still pending; each ViewChangeEnd lowers it, down to zero,
        /// and the batch print waits for it to fall to zero.
        /// </summary>
        private int Loading = 0;

        public MapsLocations(IList<PinInfo> pinInfoList)
        {
            InitializeComponent();
            _pinInfoList = pinInfoList;
            AddPushPins();
            Loaded += MapsLocations_Loaded;
            map.ViewChangeEnd += map_ViewChangeEnd;
        }

        public string Title => Lang.Lokalizacja;

        public VisibleButtonsFlag VisibleButtons => VisibleButtonsFlag.OkVisible;

        /// <summary>
        /// With more than one entry, a blue polyline through every location is added first, then a
        /// collapsed pin per entry, so the pins sit above the line. An empty list draws an empty
        /// polyline and no pins.
        /// </summary>
        private void AddPushPins()
        {
            if (_pinInfoList.Count() == 1)
            {
                AddPushPin(_pinInfoList.First(), true);
                return;
            }
            {
                LocationCollection locations = new LocationCollection();
                _pinInfoList.ForEach(z => {
                    locations.Add(z.Location);
                });

                MapPolyline polyLine = new MapPolyline
                {
                    Stroke = new SolidColorBrush(Colors.Blue),
                    StrokeThickness = 2,
                    Opacity = 0.7,
                    Locations = locations
                };


                pinsLayer.Children.Add(polyLine);
            }




            foreach (var item in _pinInfoList)
            {
                AddPushPin(item, false);
            }
        }

        /// <summary>
        /// Pins are anchored at their bottom-left corner to the location.
        /// </summary>
        private void AddPushPin(PinInfo pinInfo, bool expanded)
        {
            
            FrameworkElement pin;
            if (!expanded)
            {
                pin = new ZgrzewPushPin();
            }
            else
            {
                pin = new ZgrzewExpandPushPin();
            }
            pin.DataContext = pinInfo;
            pinsLayer.AddChild(pin, pinInfo.Location, PositionOrigin.BottomLeft);
        }

        private void MapsLocations_Loaded(object sender, RoutedEventArgs e)
        {
            SetCenter(_pinInfoList);
        }

        /// <summary>
        /// Fits the view to the bounding box of all locations, widened by 0.0035 degrees on each
        /// side so that a lone pin still gets a visible area. An empty list leaves the view
        /// untouched.
        /// </summary>
        private void SetCenter(IList<PinInfo> pinInfoList)
        {
            if (pinInfoList.Any())
            {
                LocationRect r = new LocationRect(pinInfoList.Select(z => z.Location).ToList());
                r = new LocationRect(r.North+0.0035, r.West-0.0035, r.South-0.0035, r.East+0.0035);
                 
                
                map.SetView(r);
            }
        }


        private void map_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            Console.WriteLine("map_TargetUpdated");
        }

        private void map_TargetViewChanged(object sender, MapEventArgs e)
        {
            Console.WriteLine("map_TargetViewChanged");
        }

        private void map_ViewChangeStart(object sender, MapEventArgs e)
        {
            Console.WriteLine("map_ViewChangeStart");
        }

        private void map_ViewChangeOnFrame(object sender, MapEventArgs e)
        {
            Console.WriteLine("ViewChangeOnFrame");
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // The filter pattern lists no wildcard; AddExtension lets the dialog append the
            // extension to the typed name.
            dialog.Filter = "BMP|.bmp";
            dialog.AddExtension = true;
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                SaveMapAsImage(dialog.FileName);
            }
        }

        /// <summary>
        /// Renders at 96 DPI, so the pixel size equals the map's ActualWidth and ActualHeight
        /// truncated to whole pixels; the image is written as BMP.
        /// </summary>
        private void SaveMapAsStream(Stream stream)
        {
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(
            (int)map.ActualWidth,
            (int)map.ActualHeight,
            96d, 96d, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(map);
            BmpBitmapEncoder bmpEncoder = new BmpBitmapEncoder();
            bmpEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            bmpEncoder.Save(stream);
        }

        private void SaveMapAsImage(string fileName)
        {
            using (Stream stream = File.Create(fileName))
            {
                SaveMapAsStream(stream);
            }
        }

        public Func<VisibleButtonsFlag, CanClose>? ButtonClickedAction { get; set; }

        /// <summary>
        /// Runs on a worker thread so that waiting for each map view to finish does not block the
        /// UI; every map access is marshalled through the Dispatcher. Writes one BMP per entry into
        /// a folder under the user's documents, then opens that folder.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                // Lets any view change still running finish before the pins are cleared.
                while (Loading > 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\LanvaVo";
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                this.Dispatcher.Invoke(()=>
                {
                    pinsLayer.Children.Clear();
                    // With animation off, each SetView settles in fewer frames, so the wait per
                    // entry is shorter.
                    map.AnimationLevel = AnimationLevel.None;
                });
                foreach (PinInfo zgrzew in _pinInfoList)
                {
                    string fileName = folder + "\\ZgrzewMap_" + zgrzew.Number + ".bmp";
                    // Raised before SetView so that the ViewChangeEnd it triggers brings the
                    // counter back to zero.
                    Loading++;
                    Console.WriteLine("Start Load Zgrzew: " + zgrzew.Number);
                    this.Dispatcher.Invoke(() =>
                    {
                        pinsLayer.Children.Clear();
                        AddPushPin(zgrzew, false);
                        SetCenter(new PinInfo[] { zgrzew });
                    });
                    while (Loading>0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    // Extra delay after the view settles, giving map tiles time to draw before the
                    // capture.
                    System.Threading.Thread.Sleep(500);
                    this.Dispatcher.Invoke(()=>
                    {
                        SaveMapAsImage(fileName);
                    });
                    Console.WriteLine("End Load Zgrzew: " + zgrzew.Number);
                }
                Process.Start(folder);
           });
        }

        /// <summary>
        /// Every finished view change, from the user or from code, lowers the counter; it stops at
        /// zero, so a change the user made earlier cannot cut short the wait of the next print.
        /// </summary>
        private void map_ViewChangeEnd(object sender, MapEventArgs e)
        {
            Console.WriteLine("map_ViewChangeEnd");
            if (Loading > 0)
                Loading--;
        }
    }
}
