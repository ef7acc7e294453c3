/*
 * Holds the data for one map pin: a sequence number, a date, operator and construction-site text,
 * fitting and DN text, and a map location.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using Notification.Wpf;
using LanvaVo.Services;

namespace LanvaVo.View
{
    public class PinInfo
    {
        public int Number { get; set; }
        public DateTime Date { get; set; }
        public string Operator { get; set; }
        public string ConstructionSite { get; set; }
        public string WeldFitting { get; set; }
        public string Dn { get; set; }

        /// <summary>
        /// Location type from the WPF Bing Maps control, which holds the pin's latitude and
        /// longitude.
        /// </summary>
        public Location Location { get; set; }
    }
}
