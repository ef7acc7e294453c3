/*
 * Results that report success or failure together with a message. ResultBase holds the IMessage
 * and leaves IsSuccess to subclasses: ErrorResult always reports false and OKResult always reports
 * true. StringMessage wraps a fixed string, and a result built without a message gets an empty
 * StringMessage.
 */
namespace LanvaVo.Common.Results
{
    public class ErrorResult : ResultBase
    {
        public ErrorResult(IMessage message) : base(message)
        {
        }

        public override bool IsSuccess()
        {
            return false;
        }
    }

    public class StringMessage : IMessage
    {
        private readonly string message;

        public StringMessage(string message)
        {
            this.message = message;
        }

        public string GetStringMessage()
        {
            return this.message;
        }
    }

    public class OKResult : ResultBase
    {
        public OKResult() { }

        public OKResult(IMessage message) : base(message) { }

        public override bool IsSuccess()
        {
            return true;
        }

        /// <summary>
        /// Each call returns a new instance whose message is an empty StringMessage.
        /// </summary>
        public static IResult OK() { return new OKResult(); }
    }

    public abstract class ResultBase : IResult
    {
        protected IMessage message;

        public abstract bool IsSuccess();

        protected ResultBase()
        {
            // Because of this default, GetMessage does not return null for a result made with the
            // parameterless constructor.
            this.message = new StringMessage("");
        }

        public ResultBase(IMessage message)
        {
            this.message = message;
        }

        public virtual IMessage GetMessage()
        {
            return this.message;
        }
    }
}
