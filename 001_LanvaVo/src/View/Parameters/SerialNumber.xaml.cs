/*
 * Turns a DateTimePicker's dropdown calendar into a year-only picker. Configuring a picker gives
 * its template's popup and calendar a back reference to the picker in Tag. Opening the popup
 * switches the calendar to decade view. Clicking a year leaves decade view, which writes that
 * year's display date into the picker and closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;

namespace LanvaVo.View.Parameters
{
    /// <summary>
    /// Interaction logic for SerialNumber.xaml
    /// </summary>
    public partial class SerialNumber : UserControl
    {
        public SerialNumber()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks up named template parts, so the picker's template must already be applied; any
        /// part that is not found is skipped.
        /// </summary>
        private void ConfigureYearPickOnlyCalendar(object sender, RoutedEventArgs e)
        {
            var picker = sender as DateTimePicker;
            if (picker != null)
            {
                if (picker.Template.FindName("PART_Popup", picker) is Popup popup)
                {
                    popup.Tag = picker;
                    popup.Opened += SetCalendarDisplayModeToDecade;
                }

                if (picker.Template.FindName("PART_Calendar", picker) is Calendar calendar)
                {
                    calendar.Tag = picker;
                    calendar.DisplayModeChanged += CloseCalendarOnYearPick;
                }
            }
        }

        private void CloseCalendarOnYearPick(object sender, CalendarModeChangedEventArgs e)
        {
            var calendar = sender as Calendar;
            // Clicking a year in decade view moves the calendar to year view, and that mode change
            // is what triggers the pick.
            if (calendar != null && calendar.DisplayMode != CalendarMode.Decade)
            {
                calendar.SelectedDate = calendar.DisplayDate;
                ((DateTimePicker)calendar.Tag).Value = calendar.DisplayDate;
                ((DateTimePicker)calendar.Tag).IsOpen = false;
                // Resets the view for the next opening. This raises DisplayModeChanged again, but
                // the Decade check stops the handler from running a second time.
                calendar.DisplayMode = CalendarMode.Decade;
            }
        }

        /// <summary>
        /// Finds the calendar through the picker stored in the popup's Tag.
        /// </summary>
        private void SetCalendarDisplayModeToDecade(object sender, EventArgs e)
        {
            var popup = sender as Popup;

            if (popup != null)
            {
                var picker = popup.Tag as DateTimePicker;

                if (picker != null)
                {
                    var calendar = picker.Template.FindName("PART_Calendar", picker) as Calendar;

                    if (calendar != null)
                    {
                        calendar.DisplayMode = CalendarMode.Decade;
                    }
                }
            }
        }
    }
}
