/*
 * Contracts for an operation outcome and its message text, read as a pair.
 */
namespace LanvaVo.Common.Results
{
    public interface IResult
    {
        bool IsSuccess();
        IMessage GetMessage();
    }

    public interface IMessage
    {
        string GetStringMessage();
    }
}
