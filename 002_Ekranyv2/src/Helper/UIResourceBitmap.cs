/*
 * Holds a bitmap resource and its ID and converts the image to and from BMP bytes. BitmapData
 * carries the image through XML as hexBinary, and ToStream gives the BMP bytes in a new stream.
 * UpdateFromStream loads a replacement image on the application's UI dispatcher and then raises
 * PropertyChanged for Bitmap.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;

namespace Ekranyv2.Helper
{
    [Serializable]
    public class UIResourceBitmap : INotifyPropertyChanged
    {
        public ushort ID { get; set; }

        public UIResourceBitmap()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private BitmapSource bitmap;
        /// <summary>
        /// Excluded from XML, because the image travels through BitmapData instead. Setting this
        /// property raises no change event.
        /// </summary>
        [XmlIgnore]
        public BitmapSource Bitmap
        {
            get
            {
                return bitmap;
            }
            set
            {
                bitmap = value;
            }
        }

        [XmlElement(DataType = "hexBinary")]
        public byte[] BitmapData
        {
            get
            {
                byte[] bit = null;
                using (MemoryStream m = new MemoryStream())
                {
                    // Each read encodes the current image as BMP again.
                    BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(Bitmap));
                    encoder.Save(m);
                    bit = m.ToArray();
                }
                
                return bit;
            }
            set
            {
                Bitmap = new BitmapImage();
                BitmapImage bi = (BitmapImage)Bitmap;
                using (MemoryStream m = new MemoryStream(value))
                {
                    bi.BeginInit();
                    // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                    // right after.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = m;
                    bi.EndInit();
                }
            }
        }

        public MemoryStream ToStream()
        {
            MemoryStream mem = new MemoryStream();
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(Bitmap));
            // The returned stream is left positioned after the written data.
            encoder.Save(mem);
            return mem;
        }

        public void UpdateFromStream(Stream stream)
        {
            // The load is queued and runs later on the UI thread, so the stream must stay readable
            // until then.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Bitmap = new BitmapImage();
                BitmapImage bi = (BitmapImage)Bitmap;
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = stream;
                bi.EndInit();
                NotifyPropertyChaged("Bitmap");
            }));
        }

        public void NotifyPropertyChaged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
