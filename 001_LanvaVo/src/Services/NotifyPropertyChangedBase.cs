/*
 * Base class whose NotifyChanged raises PropertyChanged with the calling member's name. The
 * event's backing field is NonSerialized, so serializers skip subscribers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanvaVo.Services
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
