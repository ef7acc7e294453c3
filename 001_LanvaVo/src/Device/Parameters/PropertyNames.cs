/*
 * Keeps one shared, read-only PropertyChangedEventArgs per property name, so a change notification
 * for these properties can pass a ready instance instead of allocating a new one each time.
 */
using System.ComponentModel;

namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// Change notifications raised by the operator and construction site lists.
    /// </summary>
    public static class PropertyNames
    {
        /// <summary>
        /// nameof sets each PropertyName to the field's own name, here "SelectionMode", so renaming
        /// a field also renames the notified property.
        /// </summary>
        public static readonly PropertyChangedEventArgs SelectionMode = new PropertyChangedEventArgs(nameof(SelectionMode));
        public static readonly PropertyChangedEventArgs SelectionModeList = new PropertyChangedEventArgs(nameof(SelectionModeList));
        public static readonly PropertyChangedEventArgs ConstructionSiteSelection = new PropertyChangedEventArgs(nameof(ConstructionSiteSelection));
        public static readonly PropertyChangedEventArgs ConstructionSiteBadge = new PropertyChangedEventArgs(nameof(ConstructionSiteBadge));
        public static readonly PropertyChangedEventArgs OperatorSelection = new PropertyChangedEventArgs(nameof(OperatorSelection));
        public static readonly PropertyChangedEventArgs OperatorBadge = new PropertyChangedEventArgs(nameof(OperatorBadge));
    }
}
