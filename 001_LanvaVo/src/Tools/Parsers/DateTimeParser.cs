/*
 * Parses date and date-time strings strictly against caller-supplied format lists, using the
 * invariant culture, and returns null instead of throwing when no format matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanvaVo.Tools.Parsers
{
    public class DateTimeParser : IDateTimeParser
    {
        /// <summary>
        /// Copied to arrays once in the constructor, so every parse reuses the same snapshot of the
        /// caller's sequences.
        /// </summary>
        private readonly string[] formatyDaty;
        private readonly string[] formatyDatyCzasu;

        public DateTimeParser(IEnumerable<string> formatyDaty, IEnumerable<string> formatyDatyCzasu)
        {
            this.formatyDaty = formatyDaty.ToArray();
            this.formatyDatyCzasu = formatyDatyCzasu.ToArray();
        }

        public DateTime? ParseDate(string value)
        {
            DateTime result;
            // TryParseExact succeeds only when the whole string matches one of the formats; a null
            // or non-matching input gives false and so null.
            return DateTime.TryParseExact(value, formatyDaty, CultureInfo.InvariantCulture, DateTimeStyles.None,
                out result)
                ? result
                : (DateTime?) null;
        }

        /// <summary>
        /// Same rule as ParseDate, but checked against the date-time format list.
        /// </summary>
        public DateTime? ParseDateTime(string value)
        {
            DateTime result;
            return DateTime.TryParseExact(value, formatyDatyCzasu, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out result)
                ? result
                : (DateTime?) null;
        }
    }
}
