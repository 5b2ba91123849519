using BoardSharedStructures;
using System.Collections.ObjectModel;
using BoardBaseClasses;

namespace EvvaRex.DB_Manager.Relations
{
    /// <summary>
    /// RelationsList: Holds a list of KeyedItems that has an Element as Key and an Element as Value.
    /// </summary>
    public class RelationsKeyedCollection : KeyedCollection<Element, KeyedItem<Element, Element>>
    {
        /// <summary>
        /// The key is the KeyedItem's own Key, so two items with the same Element cannot be added;
        /// Add throws on a duplicate.
        /// </summary>
        protected override Element GetKeyForItem(KeyedItem<Element, Element> item)
        {
            return item.Key;
        }
    }

    /// <summary>
    /// Holds a summarized list of relations, Elemen is the key and the lesses list is the Value property.
    /// </summary>
    public class RelationSummarizedKeyedCollection :
        KeyedCollection<Element, KeyedItem<Element, ObservableCollection<int>>>
    {
        protected override Element GetKeyForItem(KeyedItem<Element, ObservableCollection<int>> item)
        {
            return item.Key;
        }
    }

    /// <summary>
    /// Stands for an element (key) and his relations (value).
    /// </summary>
    /// <typeparam name="T">The key.</typeparam>
    /// <typeparam name="K">The value.</typeparam>
    public class KeyedItem<T,K> : BoardBindableClass
    {
        private T _key;
        private K _value;

        public T Key
        {
            get { return _key; }
        }

        public K Value
        {
            get { return _value; }
            set 
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }

        public KeyedItem()
        {

        }

        public KeyedItem(T key, K value)
        {
            _key = key;
            _value = value;
        }
    }
}
