using Microsoft.Maps.MapControl.WPF;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.MVVM;
using LanvaVo.Properties;
using LanvaVo.Reports;
using LanvaVo.Resources;
using LanvaVo.Services;
using LanvaVo.Utilities;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;
using Location = Microsoft.Maps.MapControl.WPF.Location;

namespace LanvaVo.View
{
    public partial class WeldsPage : UserControl, IModule, IViewPage
    {
        DeviceConnection _connection;
        IUnityContainer _container;
        IEventAggregator _agregator;
        bool ShowMapy;

        IDevice _device;
        BusyService _busyService;
        MinTaskDelay _minTaskDelay = new MinTaskDelay();
        private Filtrowanie filtr;
        string _languageString = Settings.Default.Language.Substring(0, 2);
        private int RokNumerRaportu;
        private int NumerRaportu;
        public string Title
        {
            get { return Lang.Welds; }
        }

        IRegionManager _regionManager;
        bool _isVisible;

        public WeldsPage(IUnityContainer container, IRegionManager regionManager, IEventAggregator agr)
        {
            InitializeComponent();

            _container = container;
            _agregator = agr;
            _regionManager = regionManager;
            _connection = _container.Resolve<DeviceConnection>();
            _busyService = _container.Resolve<BusyService>();

            _connection.PropertyChanged += ConnectionWatcher;
        }

        private void ConnectionWatcher(object sender, PropertyChangedEventArgs e)
        {
            // The page is rebuilt only while it is shown; a hidden page picks up the new device
            // through OnActivate when shown again.
            if (_isVisible && e.PropertyName.Equals("Device"))
            {
                // Property changes may come from a non-UI thread, so the grid work is posted to
                // the dispatcher.
                Dispatcher?.BeginInvoke((Action)(()=> 
                { 
                    OnActivate();
                    ConfigureDataGrid();
                }));
            }             
        }

        public void Initialize()
        {
            _container.RegisterInstance(this);
            _container.Resolve<RibbonService>().AddTab((ControlTemplate)Resources["zgrzewyTab"]);
            _container.Resolve<RibbonService>().AddContextualTabGroup((ControlTemplate)Resources["zgrzewyContextual"]);

            _agregator.GetEvent<DeviceInitializedEvent>().Subscribe(OnDeviceInitialized, true);
        }

        private void OnDeviceInitialized(IDevice device)
        {
            Dispatcher.Invoke(() =>
            {
                // The page registers or removes itself in the main region according to whether the
                // new device records welds, and never adds a second copy.
                var welPage = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType().Name == "WeldsPage");

                if (device.RecordWelding.Enabled && welPage == null)
                {
                    _regionManager.RegisterViewWithRegion("main", typeof(WeldsPage));                    
                }                

                if (!device.RecordWelding.Enabled && welPage != null)
                {
                    _regionManager.Regions["main"].Remove(welPage);                    
                }
            });
        }

        public void OnActivate()
        {
            _isVisible = true;

            DataContext = _device = _connection.Device;

            _container.Resolve<RibbonService>().ShowContextualTab(Lang.Welds);            

            SetButtonsVisibility();
        }


        public void DownloadAndSaveWelds()
        {            
            _busyService.ShowBusyWindow(Lang.DownloadingWelds);

            // Navigation, download and save run in order on the UI thread; a fixed pause lets the
            // page show, and saving waits until the download has finished.
            Dispatcher.InvokeAsync(async () =>
            {
                _regionManager.RequestNavigate("main", "WeldsPage");                

                await Task.Delay(1000);

                await DownloadWeldsAsync();

                SaveToFile_Click(null, null);
            });
        }

        public void OnDeactivate()
        {
            _isVisible = false;

            _container.Resolve<RibbonService>().HideContextualTab(Lang.Welds);
        }

        
        private void SetButtonsVisibility()
        {            
            VisibilityManager.ShowMapButton.Visible = _device.RecordWelding.Location ? Visibility.Visible : Visibility.Collapsed;
            VisibilityManager.ShowSaveButton.Enabled = !_device.IsWeldListFromMemoryDump();
        }

        private void SfDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            ConfigureDataGrid();
        }

        private void ConfigureDataGrid()
        {
            //HideColumn
            if (_device.WeldRecordPropertyNameList != null)
            {
                foreach (var column in SfDataGrid.Columns)
                {
                    // A column is hidden when its mapping name is absent from the device's weld
                    // record fields.
                    column.IsHidden = _device.WeldRecordPropertyNameList.FirstOrDefault(x => x.Equals(column.MappingName)) == null;
                }
            }
            
            // Row details appear only when there is something extra to show: location,
            // traceability, or the service log for users with the Service role.
            if (_device.RecordWelding.Location || 
                _device.RecordWelding.Traceability ||
                (AccessControl.Current.ContainRole("Service") && (_device.WeldRecordPropertyNameList?.Contains("ServiceLog") ?? false)))
            {
                SfDataGrid.DetailsViewDefinition = new DetailsViewDefinition()
                {
                    new TemplateViewDefinition()
                    {
                        RowTemplate = SfDataGrid.Resources["RowDetails"] as DataTemplate
                    }
                };
            }
            else
            {
                SfDataGrid.DetailsViewDefinition = null;
            }            
        }

        private async void DownloadWelds_Click(object sender, RoutedEventArgs e)
        {
            await DownloadWeldsAsync();
        }

        private async Task DownloadWeldsAsync()
        {
            //check
            if (Branding.Current.DeviceAcces().GetSettings(_device.DeviceType.DeviceModel).OpenWelds == false)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Lang.NieobslugiwaneUrzadzenie, Lang.Infotext, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _busyService.ShowBusyWindow(Lang.DownloadingWelds);

            //delay for busy visualisation
            _minTaskDelay.StartTask(750);

            await _device.ExecuteAsync(DeviceAction.DownloadWelds);

            await _minTaskDelay.FinishTask();

            _busyService.HideBusyWindow();

            // A non-empty device status after the download is reported to the user as a warning.
            if (!string.IsNullOrWhiteSpace(_device.Status))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(_device.Status, Lang.Message, MessageBoxButton.OK, MessageBoxImage.Warning);
            }           
        }

        private async void SaveToFile_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = Lang.Welds + "|*" + _device.WeldsFile.FileExt,
                FileName = Lang.Welds + "_" + _device.WelderOwner.Name1.Replace(' ', '-') + "_" + _device.Name.Replace(' ', '-') + "_" + _device.SerialNumber.ToString().Replace('/','-') + "_" + DateTime.Now.ToString("yyyyMMdd")
            };

            if (dialog.ShowDialog() == true)
            {
                _container.Resolve<BusyService>().ShowBusyWindow(Lang.PleaseWait);

                _device.WeldsFile.FileName = dialog.FileName;                               

                try
                {
                    await _device.ExecuteAsync(DeviceAction.SaveWelds);
                }
                catch (Exception ex)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, Lang.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                _container.Resolve<BusyService>().HideBusyWindow();
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // Printing and the map need welds; with none the dialog does not open.
            if (_device.WeldList == null)
                return;

            if (_device.WeldList.Count == 0)
                return;

            filtr = CreateFilterRange();

            filtrowanie.DataContext = filtr;

            filtrowanie.Show();
            filtrowanie.Focus();

            ShowMapy = false;
        }

        /// <summary>
        /// Builds the filter dialog state from the current weld list; dates and numbers default to
        /// the full range of the list.
        /// </summary>
        private Filtrowanie CreateFilterRange()
        {
            Filtrowanie filter = new Filtrowanie();

            filter.StartDate = _device.WeldList.Min(z => z.Date);
            filter.EndDate = _device.WeldList.Max(z => z.Date);

            // Guards the number range; with one weld the field holds a single number, otherwise
            // "min-max" to cover the whole list.
            if (_device.WeldList.Count > 0)
            {
                dynamic min = _device.WeldList.Min(z => z.Number);
                dynamic max = _device.WeldList.Max(z => z.Number);
                filter.Numbers = _device.WeldList.Count > 1 ? String.Format("{0}-{1}", min, max) : String.Format("{0}", min);
            }

            filter.LocationFilter = _device.RecordWelding.Location ? Visibility.Visible : Visibility.Collapsed;
            filter.TraceabilityFilter = _device.RecordWelding.Traceability ? Visibility.Visible : Visibility.Collapsed;

            //AvailableReports
            var avalilableLanguages = Reports.ReportsFactory.GetAvalilableReportCultures(_device.DeviceType.DeviceBrand, _device.DeviceType.DeviceModel, _device.SoftwareVersion);

            // The language picker is shown only when there is a real choice; with one or no
            // culture the language stays unset and OK falls back to the application language.
            if (avalilableLanguages.Count > 1)
            {
                filter.LanguageFilter = Visibility.Visible;
                filter.LanguageList.AddRange(avalilableLanguages?.Select(z => z.Name.Substring(0,2) + " - " + z.GetLanguageString()).Distinct());
                filter.LanguageSelected = filter.LanguageList.FirstOrDefault(z => z.Substring(0, 2).Equals(_languageString));                

                //lang auto select
                if (string.IsNullOrEmpty(filter.LanguageSelected))
                {
                    filter.LanguageSelected = filter.LanguageList.FirstOrDefault(z => z.Substring(0, 2).Equals("en"));
                }
                if (string.IsNullOrEmpty(filter.LanguageSelected))
                {
                    filter.LanguageSelected = filter.LanguageList.FirstOrDefault(z => z.Substring(0, 2).Equals("pl"));
                }
                if (string.IsNullOrEmpty(filter.LanguageSelected))
                {
                    filter.LanguageSelected = filter.LanguageList.FirstOrDefault();
                }
            }

            foreach (var item in _device.ErrorDescription)
            {
                filter.Oceny.Add(new WeldRating() { Code = item.Key, Description = item.Value });
            }

            // Codes found in the welds but missing from the device's descriptions are added with
            // an empty description, so every weld can still pass the rating filter.
            foreach (var errorCode in _device.WeldList.Select(z => z.ErrorCode).Distinct())
            {
                if (filter.Oceny.Count(p => p.Code == errorCode) == 0)
                {
                    filter.Oceny.Add(new WeldRating() { Code = errorCode, Description = "" });
                }
            }

            // All ratings, operators, sites, kits and element types start selected, so an
            // untouched dialog matches every weld.
            filter.WybraneOceny.AddRange(filter.Oceny);

            filter.Operatorzy.AddRange(_device.WeldList.Select(z => (string)z.Operator).Distinct());
            filter.WybraniOperatorzy.AddRange(filter.Operatorzy);

            filter.Budowy.AddRange(_device.WeldList.Select(z => (string)z.ConstructionSite).Distinct());
            filter.WybraneBudowy.AddRange(filter.Budowy);

            // Kit and element type filters exist only when the device records those fields;
            // otherwise they are never applied in OkButton_Click.
            if (_device.WeldRecordPropertyNameList.Contains("WelderName"))
            {
                filter.ZestawyFiltr.AddRange(_device.WeldList.Select(z => (string)z.WelderName).Distinct());
                filter.WybraneZestawy.AddRange(filter.ZestawyFiltr);

                filter.WelderNameFilter = Visibility.Visible;
            }

            if (_device.WeldRecordPropertyNameList.Contains("ElementType"))
            {
                filter.TypyElementu.AddRange(_device.WeldList.Select(z => (string)z.ElementType).Distinct());
                filter.WybraneTypyElementu.AddRange(filter.TypyElementu);

                filter.ElementTypeFilter = Visibility.Visible;
            }

            return filter;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            filtrowanie.Close();

            NumerRaportu = ServiceLocator.Current.GetInstance<IRegistryPropertyService>().GetValue<int>("NumerRaportu", 0);
            RokNumerRaportu = ServiceLocator.Current.GetInstance<IRegistryPropertyService>().GetValue<int>("RokNumeruRaportu", 2020);

            // The report counter restarts at 1 whenever the stored year differs from the current
            // year, so numbers run per calendar year, e.g. "001/2024" is the first report of that
            // year.
            if (RokNumerRaportu != DateTime.Now.Year)
            {
                RokNumerRaportu = DateTime.Now.Year;
                NumerRaportu = 1;
            }

            string numer_raportu = NumerRaportu.ToString("000") + "/" + RokNumerRaportu.ToString();

            //Header
            WeldsRaportHeaderData info = new WeldsRaportHeaderData
            {
                NumerRaportu = numer_raportu,
                Numerfabryczny = _device.SerialNumber.Text,
                NazwaUrzadzenia = _device.Name,
                NumerUrzadzenia = _device.Name + " " + _device.SerialNumber.Text,
                WlascicielLinia1 = _connection.Device.WelderOwner.Name1,
                WlascicielLinia2 = _connection.Device.WelderOwner.Name2,
                WlascicielAdres = _connection.Device.WelderOwner.Address1 ?? "",
                TerminKalibracji = _device.CalibrationDates?.ValidityDate ?? DateTime.MinValue,
                RokProdukcjiUrzadzenia = _device.SerialNumber.ManufactureDate,
            };

            // A current welding kit replaces the device identity and calibration in the header,
            // except on RZEN2000 devices, which keep their own serial number and calibration date.
            if (_device.WeldingKits?.CurrentWeldingKit != null && _device.DeviceType.DeviceBrand != DeviceBrand.RZEN2000)
            {
                info.NazwaUrzadzenia = _device.WeldingKits.CurrentWeldingKit.Name;
                info.Numerfabryczny = _device.WeldingKits.CurrentWeldingKit.SerialNumber;
                info.NumerUrzadzenia = _device.WeldingKits.CurrentWeldingKit.Name + " " + _device.WeldingKits.CurrentWeldingKit.SerialNumber;
                info.TerminKalibracji = _device.WeldingKits.CurrentWeldingKit.CalibrationValidityDate ?? DateTime.MinValue;
                // Only the kit's manufacture year is known, so 1 January of that year stands in
                // for the date.
                info.RokProdukcjiUrzadzenia = new DateTime(_device.WeldingKits.CurrentWeldingKit.ManufactureYear, 1, 1);
            }
            
            // An indeterminate location or traceability checkbox (null) still shows those columns
            // in the report; the matching filters below are then not applied.
            info.UseLocalization = filtr.Location ?? true;
            info.UseTraceability = filtr.Traceability ?? true;
            info.UseWeatherCondition = _device.RecordWelding.WeatherCondition;
            info.UseCalibration = _device.CalibrationDates?.ValidityDate != null;
            info.UseCooling = _device.Cooling?.Cooling ?? false;
            info.UseNotes = _device.RecordWelding.InfoText;
            // Aligner and power source messages count as used unless explicitly false, so a
            // missing fitting check enables them; scrape needs an explicit true.
            info.UseAligner = _device.VerifyWeldFitting?.AlignerMessage != false;
            info.UseScrape = _device.VerifyWeldFitting?.PipeScrapeMessage == true;
            info.UsePowerSource = _device.VerifyWeldFitting?.PowerSourceMessage != false;


            List<int> Numbers = new List<int>();

            // Each match is one number or an inclusive range "a-b"; a range expands to every
            // number in it, so "3-5,9" gives 3, 4, 5 and 9. A reversed range such as "5-3" adds
            // nothing, and text without digits yields no numbers, so every weld is filtered out.
            Regex regexNumber = new Regex(@"(\d+)-?(\d*)?([,;]*(?!$))?", RegexOptions.IgnoreCase);

            foreach (Match match in regexNumber.Matches(filtr.Numbers))
            {
                int start = int.Parse(match.Groups[1].Value);
                int end = match.Groups[2].Value.IsNullOrWhiteSpace() ? int.Parse(match.Groups[1].Value) : int.Parse(match.Groups[2].Value);

                for (int i = start; i <= end; i++)
                {

                    Numbers.Add(i);
                }
            }

            // Number, date, rating, operator and site are always applied; a weld must appear in
            // every selected list. An unticked list entry therefore removes all welds carrying
            // that value.
            var queryResult = _device.WeldList.Where(z => Numbers.Count(n => n == z.Number) > 0 &&

                                                     z.Date >= filtr.StartDate.Date &&
                                                     z.Date <= filtr.EndDate.Date + TimeSpan.FromDays(1) &&

                                                     (filtr.WybraneOceny.Count(w => w.Code == z.ErrorCode) > 0) &&

                                                     (filtr.WybraniOperatorzy.Count(w => w == (string)z.Operator) > 0) &&
                                                     (filtr.WybraneBudowy.Count(w => w == (string)z.ConstructionSite) > 0)
            );

            if (filtr.WelderNameFilter == Visibility.Visible)
            {
                queryResult = queryResult.Where(z =>           
                    (filtr.WybraneZestawy.Count(w => w == (string)z.WelderName) > 0) 
                );
            }

            if (filtr.ElementTypeFilter == Visibility.Visible)
            {
                queryResult = queryResult.Where(z =>
                    (filtr.WybraneTypyElementu.Count(w => w == (string)z.ElementType) > 0)
                );
            }

            //location
            if (filtr.LocationFilter == Visibility.Visible && filtr.Location != null)
            {
                queryResult = queryResult.Where(z => 
                    z.Location.HasValue == filtr.Location
                );
            }

            //traceability
            if (filtr.TraceabilityFilter == Visibility.Visible && filtr.Traceability != null)
            {
                queryResult = queryResult.Where(z => 
                    z.TraceabilityCodes.HasValue == filtr.Traceability
                );
            }

            // Report language is the first two letters of the chosen entry, e.g. "de - ..." gives
            // "de"; with no choice the application language is used.
            _languageString = string.IsNullOrEmpty(filtr.LanguageSelected) ? Settings.Default.Language.Substring(0,2) : filtr.LanguageSelected.Substring(0,2);

            var Rep = new PrintReport(Reports.ReportsFactory.GetWeldsReportPath(_device.DeviceType.DeviceBrand, _device.DeviceType.DeviceModel, _device.SoftwareVersion, _languageString));

            Rep.AddDataSource("ZgrzewInfo", info);

            //convert wellds to reporrt row
            Rep.AddDataSource("Zgrzewy", queryResult.Select(z => new WeldsReportRowData(info, z, _languageString)).ToArray());

            // ShowMapy is set by Print_Click or Map_Click when the shared filter dialog opens; it
            // decides whether OK prints a report or opens the map with the same filtered welds.
            if (!ShowMapy)
            {
                Rep.PrintEvent += Rep_Print;
                ServiceLocator.Current.GetInstance<PrintService>().Print(Rep);
            }
            else
            {                
                // Reset so the next OK prints unless the map button was used again.
                ShowMapy = false;

                // Welds without a location are skipped, since a pin needs coordinates; the map
                // shows only welds that passed every filter and carry a location.
                List<PinInfo> pins = queryResult.Where(z => z.Location.HasValue).Select(z => new PinInfo()
                {
                    Number = z.Number,
                    Date = z.Date,
                    Operator = z.Operator,
                    ConstructionSite = z.ConstructionSite,
                    Dn = z.Dn,
                    Location = new Location(z.Location.Latitude.DecimalDegrees, z.Location.Longitude.DecimalDegrees, z.Location.Altitude.Meters)
                }).ToList();

                ServiceLocator.Current.GetInstance<ChildWindowService>().ShowChildWindow(new MapsLocations(pins));
            }
        }

        private void Rep_Print()
        {
            // Runs only from the print event, so the stored number advances only after a report is
            // printed; the map path never consumes a number. The year is saved with it so the
            // yearly reset in OkButton_Click compares against the year of the last printed report.
            NumerRaportu++;
            ServiceLocator.Current.GetInstance<IRegistryPropertyService>().SetValue("NumerRaportu", NumerRaportu);
            ServiceLocator.Current.GetInstance<IRegistryPropertyService>().SetValue("RokNumeruRaportu", RokNumerRaportu);
        }

        class WeldRating
        {
            public int Code { get; set; }
            public string Description { get; set; }
            public string Display { get { return String.Format("{0} - {1}", Code, Description); } }
        }
        class Filtrowanie
        {
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public string Numbers { get; set; }

            public bool? Location { get; set; }
            public Visibility LocationFilter { get; set; } = Visibility.Collapsed;

            public bool? Traceability { get; set; }
            public Visibility TraceabilityFilter { get; set; } = Visibility.Collapsed;

            public Visibility WelderNameFilter { get; set; } = Visibility.Collapsed;
            public Visibility ElementTypeFilter { get; set; } = Visibility.Collapsed;

		    public Visibility LanguageFilter { get; set; } = Visibility.Collapsed;
            public ObservableCollection<string> LanguageList { get; set; }
            public string LanguageSelected { get; set; }


            public ObservableCollection<WeldRating> Oceny { get; set; }
            public ObservableCollection<WeldRating> WybraneOceny { get; set; }

            public ObservableCollection<string> Operatorzy { get; set; }
            public ObservableCollection<string> WybraniOperatorzy { get; set; }

            public ObservableCollection<string> Budowy { get; set; }
            public ObservableCollection<string> WybraneBudowy { get; set; }

            public ObservableCollection<string> ZestawyFiltr { get; set; }
            public ObservableCollection<string> WybraneZestawy { get; set; }

            public ObservableCollection<string> TypyElementu { get; set; }
            public ObservableCollection<string> WybraneTypyElementu { get; set; }

            public Filtrowanie()
            {
                Oceny = new ObservableCollection<WeldRating>();
                WybraneOceny = new ObservableCollection<WeldRating>();

                Operatorzy = new ObservableCollection<string>();
                WybraniOperatorzy = new ObservableCollection<string>();

                Budowy = new ObservableCollection<string>();
                WybraneBudowy = new ObservableCollection<string>();

                ZestawyFiltr = new ObservableCollection<string>();
                WybraneZestawy = new ObservableCollection<string>();

                TypyElementu = new ObservableCollection<string>();
                WybraneTypyElementu = new ObservableCollection<string>();

                LanguageList = new ObservableCollection<string>();
                LanguageSelected = string.Empty;
            }
        }

        private void filtrowanie_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((FrameworkElement)sender).Visibility == Visibility.Visible)
            {
                var story = (Storyboard)Resources["ChildOpening"];

                story.Begin((FrameworkElement)sender);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            filtrowanie.Close();
        }

        private void Map_Click(object sender, RoutedEventArgs e)
        {
            if (_device.WeldList == null)
                return;

            if (_device.WeldList.Count == 0)
                return;

            filtr = CreateFilterRange();

            filtrowanie.DataContext = filtr;

            filtrowanie.Show();
            filtrowanie.Focus();

            ShowMapy = true;
        }
    }
}
