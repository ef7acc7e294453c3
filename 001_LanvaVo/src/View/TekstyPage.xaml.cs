/*
 * Hosts a Prism module and view for editing display texts in several languages. A TextsResource is
 * loaded from XML, either from a local file or from a remote file picked from Items, and the grid
 * shows one column per language. Initialize registers the view, ribbon tabs and access handling,
 * then starts LoadSettings to fill Items. Picking an item sets SelectedItem, whose PropertyChanged
 * handler downloads the file and runs LoadFromStream. Static members reach the last constructed
 * page through Instance, and Serialize packs its Texts into counts, per-text blobs, character
 * conversions and character maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using LanvaVo.Annotations;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using System.Xml.Serialization;

namespace LanvaVo.View
{
    /// <summary>
    /// Logika interakcji dla klasy TekstyPage.xaml
    /// </summary>
    public partial class TekstyPage : UserControl, IModule, IViewPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Device link resolved from the container; it is the DataContext of the ribbon tab, and
        /// Send reads its Device.
        /// </summary>
        private DeviceConnection Connection;

        /// <summary>
        /// Points to the most recently constructed page; GetTexts, SelectedItemGUID and Serialize
        /// read through it, so GetTexts and Serialize need a page to have been built first.
        /// </summary>
        private static TekstyPage Instance = null;
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _aggregator;
        private string inputText;

        public ItemInfo SelectedItem
        {
            get { return selectedItem; }
            // Raising SelectedItem also triggers this page's own handler, which downloads and
            // loads the chosen file; assigning the same instance again returns early and loads
            // nothing.
            set
            {
                if (Equals(selectedItem, value))
                {
                    return;
                }
                selectedItem = value;
                OnPropertyChanged("SelectedItemGUID");
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// With no page or no selection, the null operand concatenates as an empty string, so the
        /// result is just "GUID:".
        /// </summary>
        public static string SelectedItemGUID { get => "GUID:"+Instance?.SelectedItem?.GUID; }
        public List<ItemInfo> Items
        {
            get { return items; }
            set
            {
                if (Equals(items, value))
                {
                    return;
                }
                items = value;
                OnPropertyChanged("Items");
            }
        }

        private TextsResource texts = new TextsResource();

        private ItemInfo selectedItem;
        private List<ItemInfo> items;
        private string outputText;

        public TextsResource Texts    
        {
            // Also announces GetTexts, so bindings to the static accessor refresh when the whole
            // resource is replaced, as LoadFromStream does.
            set { if (Equals(texts, value)) return;
                texts = value;
                OnPropertyChanged("GetTexts");
                OnPropertyChanged("Texts");
            }
            get { return texts; }
        }

        public static readonly DependencyProperty FileNameProperty
           = DependencyProperty.Register("FileName", typeof(string), typeof(TekstyPage),
                                           new PropertyMetadata(null));

        public TekstyPage(IUnityContainer container, IRegionManager regionManager, IEventAggregator aggregator)
        {
            // Hooked first so the page reacts to its own SelectedItem changes.
            this.PropertyChanged += SharedFilesViewModel_SelectedFileChanged;
            InitializeComponent();
            // The default resource starts with the single language "PL"; LoadFromStream later
            // replaces the whole resource.
            Texts.Languages.Add("PL");
            // The page is its own binding source.
            this.DataContext = this;

            Connection = container.Resolve<DeviceConnection>();

            _container = container;
            _regionManager = regionManager;
            _aggregator = aggregator;

            // Assigned last, so static accessors see this page only once its dependencies are
            // stored.
            Instance = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static TextsResource GetTexts
        {
            get
            {
                return Instance.Texts;
            }
        }



        public void Initialize()
        {
            _container.RegisterInstance(this);

            // The texts ribbon tab binds to Connection rather than to the page.
            var textsTab = _container.Resolve<RibbonService>().AddTab((System.Windows.Controls.ControlTemplate)this.Resources["ekranyTab"]);
            textsTab.DataContext = Connection;
            _container.Resolve<RibbonService>().AddContextualTabGroup((System.Windows.Controls.ControlTemplate)this.Resources["ekranyContextual"]);
            _regionManager.RegisterViewWithRegion("main", typeof(TekstyPage));
            // The true argument keeps a strong reference to this subscriber, so the handler keeps
            // firing for as long as the event exists.
            _aggregator.GetEvent<AccessControlEvent>().Subscribe(AccessControlChange, true);

            // Not awaited: the remote list loads in the background and Initialize returns at once.
            LoadSettings();
        }

        public void OnActivate()
        {
            _container.Resolve<RibbonService>().ShowContextualTab(LanvaVo.Resources.Lang.Texts);
        }

        public void OnDeactivate()
        {
            _container.Resolve<RibbonService>().HideContextualTab(LanvaVo.Resources.Lang.Texts);
        }

        private void AccessControlChange(AccessControl ac)
        {
            // Access is granted by the Service role or the Texts vendor role. The view is added to
            // or removed from the main region to match, and it is found there by type name so it
            // is not registered twice.
            bool b = false;
            b |= ac.ContainRole("Service") || ac.ContainVendorRole("Texts");

            var viewInRegion = (from v in _regionManager.Regions["main"].Views where (v.GetType().Name == "TekstyPage") select v).FirstOrDefault();
            if (b)
            {
                if (viewInRegion == null)
                {
                    _regionManager.RegisterViewWithRegion("main", typeof(TekstyPage));
                }
            }
            else
            {
                if (viewInRegion != null)
                {
                    _regionManager.Regions["main"].Remove(viewInRegion);
                }
            }
        }

        private async void LoadSettings()
        {
            // Fetching and parsing run on a worker thread; the await resumes on the calling
            // context, so Items is assigned there and raises its change notification.
            var result = await Task.Run(() =>
            {

                var files = new List<ItemInfo>();
                // Expects a FileInfo array whose entries carry GUID, Version and
                // Properties.Title/Description objects keyed by language code.
                dynamic doc = Newtonsoft.Json.JsonConvert.DeserializeObject(RemoteFunctions.Current.LoadJsonFile("TextsInfo", true));

                foreach (var o in doc.FileInfo)
                {
                    // Title and Description take the entry for the configured language first, then
                    // the first language present, then an empty string; for example, with Language
                    // "EN" and only a "PL" title, the PL text is used.
                    var item = new ItemInfo()
                    {
                        GUID = o.GUID.ToString(),
                        Version = o.Version.ToString(),
                        Title = (o.Properties.Title[Properties.Settings.Default.Language] ?? Enumerable.FirstOrDefault(o.Properties.Title.Properties())?.Value ?? "").ToString(),
                        Description = (o.Properties.Description[Properties.Settings.Default.Language] ?? Enumerable.FirstOrDefault(o.Properties.Description.Properties())?.Value ?? "").ToString(),
                    };

                    files.Add(item);
                }

                return files;
            });

            Items = result;
        }

        private void SharedFilesViewModel_SelectedFileChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                // Other properties and selections without a GUID are ignored; otherwise the file
                // is fetched synchronously on this thread and its contents replace Texts.
                if (string.IsNullOrEmpty(SelectedItem?.GUID))
                    return;
                var filename = new SharedFileInfo("GUID:" + SelectedItem.GUID);
                var data = RemoteFunctions.Current.GetFileData(filename);
                LoadFromStream(new MemoryStream(data));
            }
        }

        public string Title
        {
            get
            {
                return LanvaVo.Resources.Lang.Texts;
            }
        }

        public string OutputText
        {
            get { return outputText; }
            set
            {
                if (string.Equals(outputText, value, StringComparison.Ordinal))
                    return;
                outputText = value;
                OnPropertyChanged("OutputText");
            }
        }

        public string InputText
        {
            get
            {
                return inputText;
            }
            set
            {
                if (string.Equals(inputText, value, StringComparison.Ordinal))
                    return;
                inputText = value;

                // A character with no LCD mapping must be 7-bit ASCII and passes through as its
                // own code; anything at 128 or above throws out of the setter.
                byte getValue(char v)
                {
                    if (v < 128)
                        return (byte)v;
                    else
                        throw new Exception("Unicode out of range!");

                }

                OnPropertyChanged("InputText");
                // The output is rebuilt from scratch on each change, with each character written
                // as \x plus two uppercase hex digits; "AB" with no mappings gives \x41\x42.
                OutputText = "";

                // If getValue throws, inputText is already stored and announced, and OutputText
                // keeps only the escapes built before the failing character.
                foreach (var ch in inputText)
                {
                    var m = Texts.LCDConversions.FirstOrDefault(c => c.UnicodeChar == ch);
                    var con = m?.LCD ?? getValue(ch);
                    OutputText += $"\\x{con:X2}";
                }
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Writes the whole current resource as XML to the chosen file, the same output as the XML
        /// branch of RibbonButton_Click.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "XML|*.xml";
            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                XmlSerializer ser = new XmlSerializer(typeof(TextsResource));
                MemoryStream ms = new MemoryStream();
                ser.Serialize(ms, Texts);
                File.WriteAllBytes(dlg.FileName, ms.ToArray());
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "XML|*.xml";
            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Opened read-only with shared read access; the stream is disposed after
                // LoadFromStream has consumed it.
                using (var stream = File.Open(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    LoadFromStream(stream);
                }
            }
        }

        private void LoadFromStream(System.IO.Stream stream)
        {
            XmlSerializer ser = new XmlSerializer(typeof(TextsResource));
            TextsResource tx = (TextsResource)ser.Deserialize(stream);

            // A resource with no conversions gets 295 default entries, code points 1024 through
            // 1318, each mapped to LCD byte 63.
            if (tx.LCDConversions.Count == 0)
            {
                for (int i = 1024; i <= 1318; i++)
                {
                    tx.LCDConversions.Add(new LCDConvItem { LCD = 63, Unicode = (ushort)i });
                }
            }


            // Keeps only the column shown first and drops every other, so columns from a previous
            // resource do not linger; ToList takes a snapshot before anything is removed.
            textsDataGrid.Columns.Where(col => col.DisplayIndex != 0).ToList().ForEach(col =>
            {
                textsDataGrid.Columns.Remove(col);
            });


            // Adds one two-way column per language and an empty character map for any language
            // that lacks one, so Serialize later finds a map for each language.
            foreach (var lang in tx.Languages)
            {
                AddColumn(lang);

                if (!tx.CharsMaps.Any(a => a.Lang == lang))
                {
                    tx.CharsMaps.Add(new CharsMap { Lang = lang });
                }
            }

            // Assigned after the grid is rebuilt; the setter raises both Texts and GetTexts.
            Texts = tx;
        }

        private void AddColumn(string langName)
        {
            var column = new DataGridTextColumn();
            column.Header = langName;

            // The path [lang] binds through the row item's indexer, so an edit in the cell writes
            // back to that language's text.
            var binding = new System.Windows.Data.Binding(string.Format("[{0}]", langName));
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            column.Binding = binding;

            textsDataGrid.Columns.Add(column);
        }

        /// <summary>
        /// Builds one text's blob: first one length byte per language in Languages order, then each
        /// language's characters as LCD bytes. With languages PL and EN holding "Tak" and "Yes", it
        /// writes 3, 3, then six character bytes.
        /// </summary>
        private static byte[] SerializeLangItem(TextsResource texts, LangItem item)
        {
            var stream = new MemoryStream();

            foreach (var lang in texts.Languages)
            {
                var t = item[lang];
                var text = !string.IsNullOrEmpty(t) ? t : "";
                // The length is cast to byte, so only its low eight bits are stored; a null or
                // empty text contributes 0.
                stream.WriteByte((byte)text.Length);
            }

            foreach (var lang in texts.Languages)
            {
                var t = item[lang];
                var text = !String.IsNullOrEmpty(t) ? t : "";
                var conversions = texts.LCDConversions.AsParallel();

                foreach (var znak in text)
                {
                    LCDConvItem conv = conversions.FirstOrDefault(c => c.UnicodeChar == znak);

                    // A mapped character takes its LCD byte; an unmapped one above 127 becomes
                    // 0x3F, and any other keeps its own code.
                    var lcdChar = conv != null ? conv.LCD : (znak > 127) ? (byte)0x3F : (byte)znak;
                    
                    stream.WriteByte(lcdChar);
                }
            }

            return stream.ToArray();
        }

        /// <summary>
        /// Layout: a language count byte, then the text count, then each text's ID and blob length,
        /// then all blobs in the same order. After that come the conversion count with Unicode/LCD
        /// pairs, and finally one character map per language. The returned stream is left
        /// positioned at its end.
        /// </summary>
        public static MemoryStream Serialize()
        {
            var texts = TekstyPage.Instance.Texts;
            MemoryStream stream = new MemoryStream(); ;

            stream.WriteByte((byte)texts.Languages.Count);
            stream.WriteShort((short)texts.Texts.Count);

            var listBytes = new List<byte[]>();

            // Headers are written in this loop and blobs are kept aside, so all ID/length pairs
            // come before the concatenated blobs.
            foreach (var item in texts.Texts)
            {
                stream.WriteShort((short)item.ID);
                var bytes = SerializeLangItem(texts, item);
                stream.WriteShort((short)bytes.Length);
                listBytes.Add(bytes);
            }

            foreach (var bytes in listBytes)
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            var convList = texts.LCDConversions;

            stream.WriteUint16((UInt16)(convList.Count()));

            foreach(var conv in convList)
            {
                stream.WriteUint16(conv.Unicode);
                stream.WriteByte(conv.LCD);
            }

            // Maps follow Languages order, and First throws for a language without a map;
            // LoadFromStream and MenuItem_Click_1 add one whenever they add a language.
            foreach(var chmap in texts.Languages.Select(l => texts.CharsMaps.First(m => m.Lang == l)))
            {
                List<byte> dane = new List<byte>();
                // Entries are sorted by Id, and each adds eight bytes: each five-element slice of
                // its Data goes through a BitArray and is copied into a single byte.
                var chdata = chmap.Data.OrderBy(d => d.Id).ToArray();

                foreach (var item in chdata)
                {
                    for(int i = 0; i<8; i++)
                    {
                        BitArray array = new BitArray(item.Data.Skip(i * 5).Take(5).ToArray());
                        byte[] byteData = new byte[1];
                        array.CopyTo(byteData, 0);
                        dane.Add(byteData[0]);
                    }
                }
                stream.Write(dane.ToArray());
            }

            return stream;
        }

        /// <summary>
        /// The busy window is closed after both the device branch and the "no device" branch, and
        /// also when ExecuteAsync throws.
        /// </summary>
        public async void Send()
        {
            ProgressBarContent progContent = new ProgressBarContent();
            progContent.title.Content = LanvaVo.Resources.Lang.PreparingData;
            var child = _container.Resolve<BusyService>().ShowWindow(progContent, "");

            try
            {
                // Only an ITextDevice can receive texts; the progress callback is attached only
                // when the device also implements IProgressAction.
                var dev = Connection.Device;

                if (dev is Device.ITextDevice textDevice)
                {
                    progContent.title.Content = LanvaVo.Resources.Lang.UpdatingDataMessage;

                        if (Connection.Device is Device.IProgressAction prog)
                        {
                            prog.ProgressAction = ((progress) =>
                            {
                                progContent.Value = progress;
                            });
                        };
                        // The resource is handed to the device before the write action runs; any
                        // error text the device sets afterwards is shown to the user.
                        textDevice.TextsResource = Texts;
                        await Connection.Device.ExecuteAsync(Device.DeviceAction.WriteTexts);
                    
                        if (!string.IsNullOrEmpty(textDevice.TextsErrorMessage))
                        {
                            MessageBox.Show(textDevice.TextsErrorMessage);
                        }
                
                }
                else
                {
                    MessageBox.Show("No text device.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                child.Close();
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Send();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Describes a remote texts file listed by LoadSettings; its GUID names the file that the
        /// selection handler downloads.
        /// </summary>
        public class ItemInfo
        {
            public string GUID { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string Version { get; set; }
        }

        private void RibbonButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog() { Filter = "XML|*.xml|CSV|*.csv" };
            if (dlg.ShowDialog() == true)
            {
                var ext = Path.GetExtension(dlg.FileName);
                // The extension match is case-sensitive, so .XML or .CSV falls through to the
                // unsupported-type message.
                switch (ext)
                {
                    case ".xml":
                        var ser = new XmlSerializer(typeof(TextsResource));
                        MemoryStream ms = new MemoryStream();
                        ser.Serialize(ms, Texts);
                        File.WriteAllBytes(dlg.FileName, ms.ToArray());
                        break;
                    case ".csv":
                        // The header row is ID followed by each language. Each row then quotes the
                        // ID and each translation as they are, with every field followed by a
                        // comma.
                        StringBuilder sb = new StringBuilder();
                        var line1 = "\"ID\",";
                        foreach (var lang in Texts.Languages)
                        {
                            line1 += "\"" + lang + "\",";
                        }
                        sb.AppendLine(line1);

                        foreach (var text in Texts.Texts)
                        {
                            line1 = "\"" + text.ID.ToString() + "\",";
                            foreach (var lang in Texts.Languages)
                            {
                                line1 += "\"" + text[lang] + "\",";
                            }
                            sb.AppendLine(line1);
                        }

                        File.WriteAllText(dlg.FileName, sb.ToString());
                        break;
                    default:
                        MessageBox.Show(LanvaVo.Resources.Lang.UnsupportedFileType);
                        break;
                }

            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            LanguageNameMessage mess = new LanguageNameMessage();
            // On OK, the new language gets a column, an empty character map and the text "." in
            // every existing entry; any button closes the window.
            mess.ButtonClickedAction = new Func<VisibleButtonsFlag, CanClose>((button) =>
            {
                if (button == VisibleButtonsFlag.OkVisible)
                {
                    Texts.Languages.Add(mess.name.Text);
                    Texts.CharsMaps.Add(new CharsMap { Lang = mess.name.Text});
                    foreach(var item in Texts.Texts)
                    {
                        item[mess.name.Text] = ".";
                    }
                    AddColumn(mess.name.Text);
                }

                return CanClose.Yes;
            });
            ServiceLocator.Current.GetInstance<ChildWindowService>().ShowChildWindow(mess);
        }



        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            // The column at display index 0 is never removed. For any other column, the header
            // names the language, which is dropped from Languages, CharsMaps and every item's
            // translations before the column itself goes.
            if(textsDataGrid.CurrentColumn != null)
            {
                string langName = textsDataGrid.CurrentColumn.Header.ToString();
                if (!string.IsNullOrEmpty(langName) && textsDataGrid.CurrentColumn.DisplayIndex > 0)
                {
                    Texts.Languages.Remove(langName);
                    Texts.CharsMaps.Remove(Texts.CharsMaps.FirstOrDefault(c => c.Lang == langName));

                    foreach (var item in Texts.Texts)
                    {
                        LangText text = item.Translations.FirstOrDefault(l => l.Lang == langName);

                        if(text != null)
                      item.Translations.Remove(text);
                    }

                    textsDataGrid.Columns.Remove(textsDataGrid.CurrentColumn);
                }
            }
        }

        [Serializable]
        public class LangItemExport
        {
            public string LangName { get; set; }
            public string Value { get; set; }
        }

        public class StringItemExport
        {
            public int ID { get; set; }
            public List<LangItemExport> Items {get;set;} 
        }

        /// <summary>
        /// Plain export shapes: each string by numeric ID with a list of language name/value pairs.
        /// </summary>
        public class StringsExportFileFormat
        {
            public StringItemExport[] Strings { get; set; }
        }
    }
}
