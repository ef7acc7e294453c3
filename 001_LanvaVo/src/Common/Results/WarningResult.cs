/*
 * A result whose success flag is chosen by the caller rather than fixed, optionally carrying a
 * message through ResultBase.
 */
namespace LanvaVo.Common.Results
{
    public class WarningResult : ResultBase
    {
        private readonly bool isSuccess;

        public WarningResult(bool isSuccess)
        {
            this.isSuccess = isSuccess;
        }

        /// <summary>
        /// isSuccess keeps its default false here, so a warning built from only a message reports
        /// failure.
        /// </summary>
        public WarningResult(IMessage message) : base(message)
        {
        }

        public WarningResult(bool isSuccess, IMessage message) : base(message)
        {
            this.isSuccess = isSuccess;
        }

        public override bool IsSuccess() { return isSuccess; }
    }
}
