/*
 * Global, bindable visible and enabled flags for several buttons and a group header. Each
 * VisibilityOptions raises PropertyChanged only on a real change, with the property name supplied
 * by CallerMemberName. Because Visibility's default member is Visible, the options without an
 * initializer start visible but disabled, and ShowSaveButton differs only by starting enabled.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using LanvaVo.Annotations;

namespace LanvaVo.Services
{
    public class VisibilityOptions : System.ComponentModel.INotifyPropertyChanged
    {
        private Visibility _visible;
        public Visibility Visible
        {
            get => _visible;
            set
            {
                // Equal values return early without an event; e.g. Visible = Visible in
                // ShowSaveButton's initializer raises nothing, because Visible is already the
                // default.
                if (_visible == value) return;
                _visible = value;
                OnPropertyChanged();
            }
        }

        private bool _enabled;
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                OnPropertyChanged();
            }
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
    public static class VisibilityManager
    {
        /// <summary>
        /// These static instances are created once and shared by every binding, so a flag flipped
        /// anywhere is seen by all views bound to it.
        /// </summary>
        public static VisibilityOptions UpdateTraceabilityButton { get; } = new VisibilityOptions();
        public static VisibilityOptions FormatMemoryButton { get; } = new VisibilityOptions();
        public static VisibilityOptions UpdateAdvancedParametersButton { get; } = new VisibilityOptions();

        public static VisibilityOptions ShowMapButton { get; } = new VisibilityOptions();
        public static VisibilityOptions ProgramBluetoothButton { get; } = new VisibilityOptions();
        public static VisibilityOptions GroupHeader { get; } = new VisibilityOptions();
        public static VisibilityOptions ShowSaveButton { get; } = new VisibilityOptions()
        {
            Visible = Visibility.Visible,
            Enabled = true
        };
    }
}
