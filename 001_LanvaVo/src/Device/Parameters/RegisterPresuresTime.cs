/*
 * Groups a process time type, a register interval and a list of pressure readings. The constructor
 * starts the list empty, not null.
 */
using System.Collections.Generic;


namespace LanvaVo.Device.Parameters
{
    public class RegisterPresuresTime
    {
        public ProcessTimeType TimeType { get; set; }
        public byte RegisterInterval { get; set; }
        /// <summary>
        /// Presures
        /// </summary>
        public List<double> Presures { get; set; }

        public RegisterPresuresTime()
        {
            Presures = new List<double>();
        }
    }
}
