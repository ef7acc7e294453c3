/*
 * Lists the device's welding kits and lets the user add, edit, delete or bulk-add them. New kits
 * are edited in a child window and are appended only from that window's button callback. Editing
 * opens a brand-specific editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.MVVM;
using LanvaVo.Services;

namespace LanvaVo.View.Parameters
{
  /// <summary>
  /// Interaction logic for WeldingKits.xaml
  /// </summary>
  public partial class WeldingKits : UserControl
  {
    private IDevice _device;
    /// <summary>
    /// Holds the kit being created between AddButton_Click and the callback that appends it.
    /// </summary>
    private Zestaw _zestaw;
    public WeldingKits()
    {
      InitializeComponent();
      DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      if (DataContext is IDevice device)
        _device = device;
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
      _zestaw = new Zestaw();
      ServiceLocator.Current.GetInstance<ChildWindowService>().ShowChildWindow(new EdycjaZestawuControl
      {
        DataContext = _zestaw,
        ButtonClickedAction = EdycjaZestawuButtonClicked,
      });
    }

    private void EditButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (_device.WeldingKits.CurrentWeldingKit == null) return;
      IWeldingKit kit = _device.WeldingKits.CurrentWeldingKit;
      // Only the listed brands open an editor; for any other brand the click does nothing.
      switch (_device.DeviceType.DeviceBrand)
      {
        case DeviceBrand.RZEN2000:
          ServiceLocator.Current.GetInstance<ChildWindowService>().ShowChildWindow(new EdycjaZestawuRzen2000()
          {
            DataContext = kit,
          });
          break;
        case DeviceBrand.UHEN25:
        case DeviceBrand.ZHSN:
          ServiceLocator.Current.GetInstance<ChildWindowService>().ShowChildWindow(new EdycjaZestawuControl
          {
            DataContext = kit
          });
          break;
      }
    }

    private CanClose EdycjaZestawuButtonClicked(VisibleButtonsFlag arg)
    {
      // arg is not inspected, so the kit is appended and selected for any button reported, and the
      // window may close.
      _device.WeldingKits.WeldingKitList.Add(_zestaw);
      _device.WeldingKits.WeldingKitIndex = _device.WeldingKits.WeldingKitList.Count - 1;
      return CanClose.Yes;
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
      var current = _device.WeldingKits.WeldingKitIndex;
      try
      {
        _device.WeldingKits.WeldingKitList.RemoveAt(current);
        // The selection moves to the previous kit, or to 0 or -1 when the list is empty. Removing
        // index 3 of 5 selects 2, and removing index 0 selects 0. Any exception from RemoveAt,
        // such as an out-of-range index, is swallowed.
        _device.WeldingKits.WeldingKitIndex = _device.WeldingKits.WeldingKitList.Count > 0 ? Math.Max(current - 1, 0) : -1;
      }
      catch{ }
    }

    private void AddAllButton_Click(object sender, RoutedEventArgs e)
    {
      // This does nothing when the device provides no AddAll action.
      _device.WeldingKits.AddAll?.Invoke();
    }

    private void DeleteAllButton_Click(object sender, RoutedEventArgs e)
    {
      _device.WeldingKits.WeldingKitList.Clear();
    }
  }
}
