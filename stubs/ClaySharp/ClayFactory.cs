// Stand-in for ClaySharp: the factory; any member called on it makes a new Clay object.
using System.Dynamic;

namespace ClaySharp
{
    /// <summary>
    /// Used as <c>dynamic New = new ClayFactory()</c>: <c>New.Weld()</c>, <c>New.Protection()</c>...
    /// each give a new, empty <see cref="Clay"/> object.
    /// </summary>
    public class ClayFactory : DynamicObject
    {
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = new Clay();
            return true;
        }
    }
}
