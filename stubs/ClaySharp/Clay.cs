// Stand-in for ClaySharp: a dynamic object whose members appear when first set.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;

namespace ClaySharp
{
    /// <summary>
    /// Members are set by name (<c>o.Number = 1</c>) and read by name or index (<c>o["Number"]</c>); a member never set
    /// reads as null. Converting the object to an interface gives a view of it implementing that
    /// interface, whose properties read and write the same members.
    /// </summary>
    public class Clay : DynamicObject, INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _members = new Dictionary<string, object>();
        private readonly Dictionary<Type, object> _interfaceViews = new Dictionary<Type, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        internal object GetMember(string name)
        {
            _members.TryGetValue(name, out var value);
            return value;
        }

        internal void SetMember(string name, object value)
        {
            _members[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = GetMember(binder.Name);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            SetMember(binder.Name, value);
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = GetMember((string)indexes[0]);
            return true;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (!binder.Type.IsInterface)
            {
                return base.TryConvert(binder, out result);
            }
            lock (_interfaceViews)
            {
                if (!_interfaceViews.TryGetValue(binder.Type, out result))
                {
                    result = ClayInterfaceView.Create(this, binder.Type);
                    _interfaceViews.Add(binder.Type, result);
                }
            }
            return true;
        }
    }
}
