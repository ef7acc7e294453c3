/*
 * Generic key, name and tag holders used as combo-box items: Key is the underlying value, Name a
 * text label and Tag optional extra data.
 */
using LanvaVo.Services;

namespace LanvaVo.Tools
{
    public class Views
    {
        public class ComboDataWithTag<TKey, TValue, TTag>
        {
            public TKey Key { get; set; }
            public TValue Name { get; set; }
            public TTag Tag { get; set; }
            public ComboDataWithTag(TKey key, TValue name, TTag tag)
            {
                Key = key; Name = name; Tag = tag;
            }
            /// <summary>
            /// Leaves Tag at the type's default value, which is null for reference types.
            /// </summary>
            public ComboDataWithTag(TKey key, TValue name) : this(key, name, default(TTag)) { }
        }

        public class ComboData<TKey, TValue> : ComboDataWithTag<TKey, TValue, object>
        {
            /// <summary>
            /// Fixes the tag type to object with a null tag, for items that need only a key and a
            /// name.
            /// </summary>
            public ComboData(TKey key, TValue name) : base(key, name, null) { }
        }
    }
}
