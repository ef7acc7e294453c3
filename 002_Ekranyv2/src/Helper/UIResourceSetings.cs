/*
 * Holds the list of language entries for the resources as an observable collection.
 */
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace Ekranyv2.Helper
{
    public class UIResourceSetings
    {
        /// <summary>
        /// The count is cast to one byte, so it is exact only up to 255 entries.
        /// </summary>
        public byte LangCount => (byte)Langs.Count;

        public ObservableCollection<LangItem> Langs { get; set; }

        public UIResourceSetings()
        {
            Langs = new ObservableCollection<LangItem>();
            Langs.CollectionChanged += Langs_CollectionChanged;
        }

        private void Langs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
    }
}
