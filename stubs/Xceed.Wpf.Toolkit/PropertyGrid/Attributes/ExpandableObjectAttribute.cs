// Stand-in for Xceed.Wpf.Toolkit.PropertyGrid.Attributes (imported by Device/ZEXN800Device.GlobalSettings.cs; no attribute of it is applied).
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class ExpandableObjectAttribute : Attribute
    {
    }
}
