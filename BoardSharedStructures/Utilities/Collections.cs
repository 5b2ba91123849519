using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace BoardUtilities
{
    /// <summary>Two values kept together; both can be changed.</summary>
    [Serializable]
    public class TypedPair<T1, T2>
    {
        public TypedPair() { }

        public TypedPair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; set; }

        public T2 Second { get; set; }
    }

    /// <summary>A dictionary that can be serialized with the client's data objects.</summary>
    [Serializable]
    public class GenericSerializableHashtable<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public GenericSerializableHashtable() { }

        /// <summary>With ignoreCase, string keys are compared ignoring case.</summary>
        public GenericSerializableHashtable(bool ignoreCase) : base(ignoreCase ? StringComparer.OrdinalIgnoreCase as IEqualityComparer<TKey> : null) { }

        /// <summary>Whether the key is in the table, as a Hashtable answers it.</summary>
        public bool Contains(TKey key)
        {
            return ContainsKey(key);
        }

        protected GenericSerializableHashtable(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>The first key that holds the value; the key type's default when none does.</summary>
        public TKey GetKey(TValue value)
        {
            return this.FirstOrDefault(pair => Equals(pair.Value, value)).Key;
        }

        /// <summary>The entries as pairs, in the table's order.</summary>
        public List<TypedPair<TKey, TValue>> DataValuesSerialize
        {
            get { return this.Select(e => new TypedPair<TKey, TValue>(e.Key, e.Value)).ToList(); }
        }
    }
}
