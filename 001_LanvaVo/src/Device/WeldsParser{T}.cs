/*
 * A generic front end. It asks the non-generic WeldsParser for a parse function chosen by input
 * type, brand, model, version and date parser, then applies that function to the input and the
 * existing result.
 */
namespace LanvaVo.Device
{
    using System;
    using LanvaVo.Device.Parameters;
    using LanvaVo.Tools.Parsers;

    public class WeldsParser<T>
    {
        public static bool TryParse(T input, DeviceBrand deviceBrand, DeviceModel deviceModel, Version version, IDateTimeParser dateTimeParser, ref object result)
        {
            try
            {
                // result is assigned only after Parse returns, so when an exception is thrown
                // result keeps its old value.
                result = Parse(input, deviceBrand, deviceModel, version, dateTimeParser, ref result);
                return true;
            }
            catch (Exception e)
            {
                // Any exception is printed to the console and reported to the caller only as a
                // false return.
                Console.WriteLine(e);
            }

            return false;
        }

        public static object Parse(T input, DeviceBrand deviceBrand, DeviceModel deviceModel, Version version, IDateTimeParser dateTimeParser, ref object result)
        {
            var function = WeldsParser.SelectParser(typeof(T), deviceBrand, deviceModel, version, dateTimeParser);
            // The dynamic cast binds the call at run time against the runtime type of result.
            return function(input, (dynamic)result);
        }
    }
}
