/*
 * Reacts to edits of a device's calibration dates. For users holding the vendor role, it clamps
 * the validity date into the range from the calibration date to two years after it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using LanvaVo.Services;
using Xceed.Wpf.Toolkit;

namespace LanvaVo.View.Parameters
{
    /// <summary>
    /// Interaction logic for CalibrationDates.xaml
    /// </summary>
    public partial class CalibrationDate : UserControl
    {
        public CalibrationDate()
        {
            InitializeComponent();


        }
            /// <summary>
            /// Changes something only when both dates are set and the role check passes; in all
            /// other cases the dates are left as they are.
            /// </summary>
            private void DateTimePicker_ValueChanged(object sender,
RoutedPropertyChangedEventArgs<object> e)
            {
                if (AccessControl.Current.ContainVendorRole("Calibration Date"))
                {
var calibration0 = (IDevice)DataContext;

                    if (calibration0.CalibrationDates.ValidityDate != null)
                    {
                        if (calibration0.CalibrationDates.Date != null)
                        {
// First raises the validity date to at least the calibration date, then caps it at two years
// later. A validity one year before the date becomes the date, and one three years after becomes
// the date plus two years.
calibration0.CalibrationDates.ValidityDate = new DateTime?[] {
calibration0.CalibrationDates.ValidityDate, calibration0.CalibrationDates.Date }.Max();
calibration0.CalibrationDates.ValidityDate = new DateTime?[] {
calibration0.CalibrationDates.ValidityDate, calibration0.CalibrationDates.Date.Value.AddYears(2) }.Min();
                    }
                }
            }
        }

    }

}
