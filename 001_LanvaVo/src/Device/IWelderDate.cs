/*
 * Device clock value with its date parts exposed without setters, so callers change the date
 * through Now; nullable flags mark whether date and time can be edited.
 */
using System;

namespace LanvaVo.Device
{
    public interface IWelderDate
    {
        DateTime Now { get; set; }
        int Year { get; }
        int Month { get; }
        int Day { get; }
        int Hour { get; }
        int Minute { get; }
        bool UseComputerTime { get; set; }

        void UpdateTime();
        bool? CanEditDate { get; set; }
        bool? CanEditTime { get; set; }
    }
}
