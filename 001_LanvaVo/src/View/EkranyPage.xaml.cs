using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using Ekranyv2.Controls;
using Microsoft.Practices.Unity;
using LanvaVo.Annotations;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using UIResourceManager = Ekranyv2.Helper.UIResourceManager;

namespace LanvaVo.View
{
    /// <summary>
    /// Device screens page: opens a screens file, shows each screen and the resource strings, and
    /// serialises the open screens for the firmware update file.
    /// </summary>
    public partial class EkranyPage : UserControl, IViewPage, IModule, INotifyPropertyChanged
    {
        /// <summary>
        /// Width of the offsets in the screens table: 16 bits for Short, 32 bits for Long.
        /// </summary>
        public enum TableItemVersion
        {
            Short,
            Long,
        }

        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _aggregator;
        private List<SharedFileInfo> items;
        private SharedFileInfo selectedItem;
        private UIPage selectedPage;

        /// <summary>
        /// The open screens. Static so that Serialize needs no page instance.
        /// </summary>
        public static ObservableCollection<UIPage> Pages { get; } = new ObservableCollection<UIPage>();

        /// <summary>
        /// "GUID:" and the GUID of the shared file the screens came from; just "GUID:" when none is
        /// selected or the screens came from a local file.
        /// </summary>
        public static string SelectedItemGUID { get; private set; } = "GUID:";

        public string Title => Lang.Screens;

        public List<SharedFileInfo> Items
        {
            get { return items; }
            set
            {
                if (Equals(items, value))
                    return;
                items = value;
                OnPropertyChanged();
            }
        }

        public SharedFileInfo SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(selectedItem, value))
                    return;
                selectedItem = value;
                SelectedItemGUID = "GUID:" + value?.GUID;
                OnPropertyChanged();
                if (value != null)
                    LoadFromStream(new MemoryStream(RemoteFunctions.Current.GetFileData(new SharedFileInfo("GUID:" + value.GUID))));
            }
        }

        public UIPage SelectedPage
        {
            get { return selectedPage; }
            set
            {
                if (Equals(selectedPage, value))
                    return;
                if (selectedPage != null)
                    selectedPage.Invalidated -= SelectedPage_Invalidated;
                selectedPage = value;
                if (selectedPage != null)
                    selectedPage.Invalidated += SelectedPage_Invalidated;
                OnPropertyChanged();
                RenderPage();
            }
        }

        public EkranyPage(IUnityContainer container, IRegionManager regionManager, IEventAggregator aggregator)
        {
            InitializeComponent();
            DataContext = this;
            _container = container;
            _regionManager = regionManager;
            _aggregator = aggregator;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Initialize()
        {
            // The module instance is the one shown in the region.
            _container.RegisterInstance(this);
            _regionManager.RegisterViewWithRegion("main", typeof(EkranyPage));
            _aggregator.GetEvent<AccessControlEvent>().Subscribe(AccessControlChange, true);
            LoadItems();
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
            // the vendor role Service Mode), under which MainWindow loads it. The view is added or
            // removed so that it matches.
            var visible = ac.ServiceMode;
            var page = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType().Name == "EkranyPage");
            if (visible && page == null)
                _regionManager.RegisterViewWithRegion("main", typeof(EkranyPage));
            if (!visible && page != null)
                _regionManager.Regions["main"].Remove(page);
        }

        private async void LoadItems()
        {
            Items = await Task.Run(() => RemoteFunctions.Current.GetFilesInfo());
        }

        /// <summary>
        /// Layout: screen count (2 bytes), then one table item per screen: its ID (2 bytes) and the
        /// offset of its record from the start of the stream (2 bytes for Short, 4 for Long); then
        /// the records in the same order, each the element count (1 byte) followed by every
        /// element's own record. Multi-byte values are written low byte first.
        /// </summary>
        public static MemoryStream Serialize(TableItemVersion version)
        {
            var records = Pages.Select(page =>
            {
                var mem = new MemoryStream();
                mem.WriteByte((byte)page.Elements.Count);
                foreach (var element in page.Elements)
                    element.Serialize(mem);
                return mem.ToArray();
            }).ToList();

            var stream = new MemoryStream();
            stream.WriteUint16((ushort)Pages.Count);

            uint offset = (uint)(2 + Pages.Count * (version == TableItemVersion.Long ? 6 : 4));
            for (int i = 0; i < Pages.Count; i++)
            {
                stream.WriteUint16(Pages[i].ID);
                if (version == TableItemVersion.Long)
                    stream.WriteUint32(offset);
                else
                    stream.WriteUint16((ushort)offset);
                offset += (uint)records[i].Length;
            }

            foreach (var record in records)
                stream.Write(record, 0, record.Length);

            return stream;
        }

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "XML|*.xml";
            if (dlg.ShowDialog() == true)
            {
                SelectedItem = null;
                using (var stream = File.Open(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    LoadFromStream(stream);
                }
            }
        }

        /// <summary>
        /// Replaces the open screens and the resources the elements draw with, and rebuilds the
        /// language columns of the strings grid.
        /// </summary>
        private void LoadFromStream(Stream stream)
        {
            XmlSerializer ser = new XmlSerializer(typeof(ScreensResource));
            ScreensResource screens = (ScreensResource)ser.Deserialize(stream);

            UIResourceManager.Bitmaps = screens.Bitmaps;
            UIResourceManager.Fonts = screens.Fonts;
            UIResourceManager.Strings = screens.Strings;
            UIResourceManager.Language = screens.Settings.Langs.FirstOrDefault()?.LangName;

            SelectedPage = null;
            Pages.Clear();
            foreach (var page in screens.Pages)
            {
                // Page is not kept in the file; the elements need it to ask for a redraw.
                foreach (var element in page.Elements)
                    element.Page = page;
                Pages.Add(page);
            }

            stringsDataGrid.Columns.Where(col => col.DisplayIndex != 0).ToList().ForEach(col => stringsDataGrid.Columns.Remove(col));
            foreach (var lang in screens.Settings.Langs)
            {
                stringsDataGrid.Columns.Add(new DataGridTemplateColumn
                {
                    Header = lang.LangName,
                    CellTemplate = (DataTemplate)Resources["stringCellTemplate"]
                });
            }
            stringsDataGrid.ItemsSource = screens.Strings;

            SelectedPage = Pages.FirstOrDefault();
        }

        /// <summary>
        /// Raised from the elements' timers on the UI thread; UIElement.Invalidate swallows what
        /// the redraw throws.
        /// </summary>
        private void SelectedPage_Invalidated(object sender, EventArgs e)
        {
            RenderPage();
        }

        private void RenderPage()
        {
            var drawing = new DrawingGroup();
            using (DrawingContext dc = drawing.Open())
            {
                dc.DrawRectangle(Brushes.White, null, new System.Windows.Rect(0, 0, 128, 128));
                if (SelectedPage != null)
                {
                    foreach (var element in SelectedPage.Elements)
                        element.Render(dc);
                }
            }
            preview.Source = new DrawingImage(drawing);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
