/*
 * Builds a serial-number string from a number and a manufacture year by filling the placeholders
 * of a chosen format, such as "{NF}/{RP:2}". Each constructor sets the format list first, and the
 * format defaults to the list's first entry. Every notification also announces Text, so a view
 * bound to the formatted string refreshes after any property change, including a change of format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using LanvaVo.Annotations;

namespace LanvaVo.Device.Parameters
{
    public class WelderSerialNumber : IDeviceSerialNumber
    {
        private int _number = 0;

        public int Number
        {
            get { return (_number); }
            set
            {
                if (_number == value)
                {
                    return;
                }

                _number = value;
                OnPropertyChanged("Number");
            }
        }


        /// <summary>
        /// Only the year part of this value is used when formatting.
        /// </summary>
        private DateTime _manufactureDat = DateTime.Now;

        public DateTime ManufactureDate
        {
            get { return (_manufactureDat); }
            set
            {
                if (Equals(_manufactureDat, value))
                {
                    return;
                }

                _manufactureDat = value;
                OnPropertyChanged("ManufactureYear");
                OnPropertyChanged("ManufactureDate");
            }
        }

        public int ManufactureYear
        {
            get { return (ManufactureDate.Year); }
            // Shifts the stored date by the difference in years and keeps month and day. AddYears
            // turns a leap day into the last day of February when the target year is not a leap
            // year.
            set
            {
                if (ManufactureYear == value)
                {
                    return;
                }
                ManufactureDate = ManufactureDate.AddYears(value - ManufactureDate.Year);
                OnPropertyChanged("ManufactureYear");
            }
        }

        private string _format = null;

        public string Format
        {
            get { return (_format); }
            set
            {
                if (string.Equals(_format, value, StringComparison.Ordinal))
                {
                    return;
                }

                _format = value;
                OnPropertyChanged("Format");
            }
        }

        private IEnumerable<string> _formatList = null;

        public IEnumerable<string> FormatList
        {
            get { return (_formatList); }
            set
            {
                if (Equals(_formatList, value))
                {
                    return;
                }

                _formatList = value;
                OnPropertyChanged("FormatList");
            }
        }

        public WelderSerialNumber()
        {
            FormatList = (new List<string>() { "{NF}/{RP:2}", "{NF}/{RP:4}", "{NF:4}/{RP:4}" });
            Format = FormatList.FirstOrDefault();
        }

        public WelderSerialNumber(IEnumerable<string> formatList)
        {
            FormatList = formatList;
            Format = FormatList.FirstOrDefault();
        }


        public override string ToString()
        {
            // {NF} or {NF:n} becomes Number padded with zeros to n digits through the "D" format.
            // With no digit the group is empty, and "D" adds no padding. For Number 7, "{NF:4}"
            // gives "0007" and "{NF}" gives "7". Format must be set, because Regex.Replace throws
            // on a null input.
            var res = Regex.Replace(Format, @"{NF:?(\d?)}",
                me =>
                {
                    if (me.Groups.Count > 1)
                    {
                        return Number.ToString("D" + me.Groups[1].Value);
                    }
                    else
                    {
                        return Number.ToString();
                    }
                });

            res = Regex.Replace(res, @"{RP:?(\d?)}", me =>
            {
                if (me.Groups.Count > 1)
                {
                    // A width of 2 keeps only the last two digits of the year, so a year ending in
                    // 05 becomes "05". Other widths pad the full year.
                    return ((me.Groups[1].Value == "2") ? ManufactureYear % 100 : ManufactureYear).ToString("D" + me.Groups[1].Value);
                }
                else
                {
                    return ManufactureYear.ToString();
                }
            });


            return (res);
        }

        /// <summary>
        /// The initializer sets these fields in order after the default constructor has picked the
        /// first built-in format. The format argument then replaces that choice.
        /// </summary>
        public static string ToString(int number, int manufactureYear, string format)
        {
            var x = new WelderSerialNumber()
            {
                Number = number,
                ManufactureYear = manufactureYear,
                Format = format
            };

            return (x.ToString());
        }


        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
        }

        public string Text { get { return (this.ToString()); } }
    }
}
