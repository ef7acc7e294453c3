/*
 * Static helpers that build IResult objects, so callers get an error, warning or OK result through
 * the interface without naming the concrete class.
 */
namespace LanvaVo.Common.Results
{
    public class ResultFactory
    {
        public static IResult Error(IMessage message)
        {
            return new ErrorResult(message);
        }

        /// <summary>
        /// isSuccess is passed straight through, so a warning can count as either success or
        /// failure in ResultCollection.IsSuccess.
        /// </summary>
        public static IResult Warning(bool isSuccess, IMessage message)
        {
            return new WarningResult(isSuccess, message);
        }

        public static IResult Ok()
        {
            return new OKResult();
        }

        public static IResult Ok(IMessage message)
        {
            return new OKResult(message);
        }
    }
}
