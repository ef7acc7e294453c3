/*
 * Weld recording settings: capacity and usage figures plus boolean switches for recorded fields,
 * with change notification for bound views.
 */
using System.Collections.Generic;

namespace LanvaVo.Device.Parameters
{
    public interface IRecordWelding : System.ComponentModel.INotifyPropertyChanged
    {
        IList<string> CanConfigure { get; set; }
        bool Enabled { get; set; }
        int Capacity { get; set; }
        int UsedSpace { get; set; }
        /// <summary>
        /// FreeSpace has no setter, unlike Capacity and UsedSpace, so implementations compute or
        /// supply it themselves.
        /// </summary>
        int FreeSpace { get; }
        string UsageText { get; set; }
        bool WeatherCondition { get; set; }
        bool AreaProtection { get; set; }
        bool Traceability { get; set; }
        bool Location { get; set; }       
        bool Operator { get; set; }
        bool Construction { get; set; }
        bool InfoText { get; set; }
        bool OutputEnergy { get; set; }
    }
}
