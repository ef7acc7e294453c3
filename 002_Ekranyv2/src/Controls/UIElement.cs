/*
 * Base for every drawable screen element. It holds the type tag, ID, bounds and owning page,
 * raises change notification for Size, and writes the common binary header that each subclass's
 * Serialize extends with its own fields. Subclasses override Render to draw into a WPF
 * DrawingContext and set TypeID in their constructors. Invalidate asks the owning page to redraw.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;
using Ekranyv2.Helper;
using System.ComponentModel.Design;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ekranyv2.Controls
{
    /// <summary>
    /// XmlInclude lets XmlSerializer handle each listed subclass wherever a UIElement is declared.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(UILabel))]
    [XmlInclude(typeof(UILine))]
    [XmlInclude(typeof(UIBitmap))]
    [XmlInclude(typeof(UIRectangle))]
    [XmlInclude(typeof(UIElipse))]
    [XmlInclude(typeof(UIGif))]
    [XmlInclude(typeof(UICheckBox))]
    [XmlInclude(typeof(UIProgressRect))]
    [XmlInclude(typeof(UIScrollLabel))]
    public class UIElement: INotifyPropertyChanged
    {
        private Helper.Rect size;
        public byte TypeID { get; set; }

        [Category("ID")]
        public ushort ID { get; set; }

        public Helper.Rect Size
        {
            get { return size; }
            set 
            {
                // X and Y are kept near 0..127. A negative value becomes 0, and one above 127 is
                // pulled back by the size: X 130 with Width 20 becomes 107.
                size = value;
                if(size.X<0)
                    size.X = 0;
                if(size.X>127)
                    size.X = 127-size.Width;
                if(size.Y<0)
                    size.Y = 0;
                if (size.Y > 127)
                    size.Y = 127 - size.Height;
                OnPreporetyChanged("Size");
            }
        }

        /// <summary>
        /// This is a NonSerialized field behind an explicit event, so binary serialization skips
        /// the subscribers.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                propertyChanged += value;
            }
            remove
            {
                propertyChanged -= value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UIPage Page { get; set; }

        public virtual void Render(DrawingContext dc)
        {
        }

        public UIElement()
        {
            ID = 0;
            Size = new Helper.Rect();
            TypeID = 0;
        }

        public void OnPreporetyChanged(string propName)
        {
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Header order is TypeID, ID, then X, Y, Width and Height, each cut to one byte.
        /// </summary>
        public virtual void Serialize(MemoryStream mem)
        {
            mem.WriteByte(TypeID);
            mem.WriteUint16(ID);
            mem.WriteByte((byte)Size.X);
            mem.WriteByte((byte)Size.Y);
            mem.WriteByte((byte)Size.Width);
            mem.WriteByte((byte)Size.Height);
        }

        public virtual void Invalidate()
        {
            if (Page != null && Page != null)
            {
                // Any exception from the page redraw is ignored and does not reach the caller.
                try
                {
                    Page.Invalidate();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
