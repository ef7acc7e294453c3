/*
 * Null-object source returned when a string resolves to no file. It has a placeholder title and
 * version, never passes Check or IsOK, and ignores version assignments.
 */
namespace LanvaVo.Services
{
    public class WrongSourceInfo:FileSourceInfo
    {
        public override string Title => "----";
        public override string FullName => Title;
        public override string Version
        {
            get => "-.-.-";
            set
            {
            }
        }

        public override bool IsOK => false;

        public override bool Check()
        {
            return false;
        }

        public WrongSourceInfo():base(null)
        {
        }
    }
}
