/*
 * A visibility table keyed by UIElementType, registered with a UI access manager as one kind of
 * UISettings. The setters return the same instance so calls chain, as in SetAllVisible followed by
 * selective hides, and a later value for an element overwrites the earlier one. An element with no
 * entry reads as Hidden, so an empty table hides everything.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace LanvaVo.Services.UIAccess.SettingsTypes
{
    public class UIElementVisiblitySettings : UISettings
    {
        private class ElementVisiblity
        {
            private readonly UIElementType _element;
            public UIElementType Element => _element;
            public Visibility Visible { get; set; }

            public ElementVisiblity(UIElementType element)
            {
                _element = element;
            }
        }

        private Dictionary<UIElementType, ElementVisiblity> _settings = new Dictionary<UIElementType, ElementVisiblity>();

        public UIElementVisiblitySettings()
        {

        }

        public UIElementVisiblitySettings SetOrChangeVisible(UIElementType type, Visibility visible)
        {
            ElementVisiblity visibility;


            if (!_settings.TryGetValue(type, out visibility))
            {
                // Each element type gets one ElementVisiblity object, which later calls reuse and
                // edit in place.
                _settings.Add(type, visibility = new ElementVisiblity(type));
            }
            visibility.Visible = visible;

            return this;
        }

        public UIElementVisiblitySettings SetAllVisible()
        {
            foreach (UIElementType type in Enum.GetValues(typeof(UIElementType)))
            {
                SetOrChangeVisible(type, Visibility.Visible);
            }
            return this;
        }
        public Visibility IsElementVisible(UIElementType elementType)
        {
            if(!_settings.TryGetValue(elementType, out ElementVisiblity visibility))
            {
                // Hidden, not Collapsed, so an element without an entry still keeps its layout
                // space.
                return Visibility.Hidden;
            }

            return visibility.Visible;
        }
    }
}
