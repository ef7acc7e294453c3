using System;

namespace LanvaVo.Tools.Parsers
{
    /// <summary>
    /// Parses dates and date-times written by devices and weld files; null when the text matches no format.
    /// </summary>
    public interface IDateTimeParser
    {
        DateTime? ParseDate(string value);

        DateTime? ParseDateTime(string value);
    }
}
