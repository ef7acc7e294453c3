/*
 * Backs a dialog where the user picks a device brand and then one of its models. The view model
 * holds a fixed brand list, and each brand carries its models in Tag. Choosing a brand rebuilds
 * the model list, and choosing a model enables the open button through change notifications. The
 * window creates the view model as its DataContext before loading XAML. It closes with
 * DialogResult true or false and exposes the chosen brand and model keys for the caller to read
 * afterwards.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using static LanvaVo.Tools.Views;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace LanvaVo.View.FileOpen
{
    /// <summary>
    /// Interaction logic for DeviceFamilyBrandSelector.xaml
    /// </summary>
    /// 
    public class DeviceFamilyBrandSelector_ViewModel : INotifyPropertyChanged
    {
        #region Models and brands sets

        private ComboData<DeviceModel, string> _selectedModel;
        public ComboData<DeviceModel, string> SelectedModel
        {
            get => _selectedModel;
            set
            {
                // These item classes do not override Equals, so this compares references, and
                // reselecting the same item raises no notifications.
                if (Equals(_selectedModel, value)) return;

                _selectedModel = value;

                // OpenButtonIsEnabled is derived from SelectedModel, so it has to be announced
                // whenever the model changes.
                RaisePropertyChanged(nameof(OpenButtonIsEnabled));
                RaisePropertyChanged(nameof(SelectedModel));
            }
        }
        public bool IsBrandSelected => SelectedBrand != null;
        public bool OpenButtonIsEnabled => SelectedModel != null;

        private ComboDataWithTag<DeviceBrand, string, List<DeviceModel>> _selectedBrand;
        public ComboDataWithTag<DeviceBrand, string, List<DeviceModel>> SelectedBrand
        {
            get => _selectedBrand;
            set
            {
                if (Equals(_selectedBrand, value)) return;

                _selectedBrand = value;

                // IsBrandSelected and ModelsFromSelectedBrand both depend on the brand, so their
                // bindings are refreshed here; SelectedModel itself is not cleared.
                RaisePropertyChanged(nameof(IsBrandSelected));
                RaisePropertyChanged(nameof(ModelsFromSelectedBrand));
                RaisePropertyChanged(nameof(SelectedBrand));
            }
        }

        private List<ComboDataWithTag<DeviceBrand, string, List<DeviceModel>>> _allBrands;
        public List<ComboDataWithTag<DeviceBrand, string, List<DeviceModel>>> AllBrands
        {
            get => _allBrands;
            set
            {
                if (Equals(_allBrands, value)) return;

                _allBrands = value;

                RaisePropertyChanged(nameof(AllBrands));
            }
        }
        public List<ComboData<DeviceModel, string>> ModelsFromSelectedBrand
        {
            // Built fresh on every read: with no brand the list is empty; otherwise each model in
            // the brand's Tag is wrapped with its description as the name. Because new item
            // objects are made each time, an item kept from an earlier read is not Equal to the
            // new ones.
            get => SelectedBrand == null
                ? new List<ComboData<DeviceModel, string>>()
                : SelectedBrand.Tag.Select(x => new ComboData<DeviceModel, string>(x, x.GetDescription())).ToList();
        }

        #endregion
        public DeviceFamilyBrandSelector_ViewModel()
        {
            // Only one brand is defined, carrying five models.
            AllBrands = new List<ComboDataWithTag<DeviceBrand, string, List<DeviceModel>>>()
            {
                new ComboDataWithTag<DeviceBrand,string,List<DeviceModel>>(DeviceBrand.ZEXN4000,DeviceBrand.ZEXN4000.ToString(), new DeviceModel[]
                {
                    DeviceModel.ZEEN_1500,DeviceModel.ZEEN_4000,DeviceModel.ZEEN_4000_PLUS,DeviceModel.ZEEN_5000,DeviceModel.ZEEN_5000_IXNORO
                }.ToList())
            };

            // With a single brand the choice is made up front, so the model list is already filled
            // when the dialog opens.
            if (AllBrands.Count == 1)
            {
                SelectedBrand = AllBrands.First();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public partial class DeviceFamilyBrandSelector : Window
    {
        /// <summary>
        /// Meant to be read after the dialog closes with a selection; a null SelectedBrand, or a
        /// DataContext that is not this view model, throws NullReferenceException.
        /// </summary>
        public DeviceBrand SelectedBrand => (DataContext as DeviceFamilyBrandSelector_ViewModel).SelectedBrand.Key;
        /// <summary>
        /// Needs SelectedModel to be set, which is also what OpenButtonIsEnabled requires before
        /// the OK button can be used.
        /// </summary>
        public DeviceModel SelectedModel => (DataContext as DeviceFamilyBrandSelector_ViewModel).SelectedModel.Key;

        public DeviceFamilyBrandSelector()
        {
            // Set before InitializeComponent so that the XAML bindings find the view model when
            // they are created.
            DataContext = new DeviceFamilyBrandSelector_ViewModel();
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Marks the dialog as cancelled, so ShowDialog returns false.
        /// </summary>
        private void Button_Click(object sender, object e)
        {
            DialogResult = false;
            Close();
        }
    }
}
