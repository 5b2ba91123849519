/*
 * Holds collection types the client serializes and an error type for server failures. The generic
 * dictionary adds only the constructors that binary serialization needs. The string dictionary
 * writes itself as a flat list of Item elements with Key and Value attributes and reads that list
 * back, so ReadXml and WriteXml must use the same names. The exception keeps a longer text beside
 * its message, either passed in or looked up from an error code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using BoardSharedStructures;

namespace BoardUtilities
{
    /// <summary>A dictionary of the client's data objects, as the server sends the folder profiles.</summary>
    [Serializable]
    public class GenericSerializableHashtableFast<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public GenericSerializableHashtableFast() { }

        /// <summary>
        /// The runtime calls this when it rebuilds an instance from a serialized stream; the base
        /// Dictionary restores the entries from info.
        /// </summary>
        protected GenericSerializableHashtableFast(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>Strings by string, kept in the settings files as Item elements.</summary>
    public class StringStringHashtable : Dictionary<string, string>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // This must be read before ReadStartElement. A self-closing element has no end tag, so
            // returning early keeps ReadEndElement from failing on the next node.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
                return;
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // The indexer is used rather than Add, so a repeated Key overwrites the earlier
                // value instead of throwing. Skip then moves past the whole Item element to its
                // next sibling.
                this[reader.GetAttribute("Key")] = reader.GetAttribute("Value");
                reader.Skip();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var item in this)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Key", item.Key);
                writer.WriteAttributeString("Value", item.Value);
                writer.WriteEndElement();
            }
        }
    }

}

namespace BoardSharedStructures
{
    /// <summary>An error the server reports, with its explanation.</summary>
    [Serializable]
    public class BoardServerException : BoardClientException
    {
        private readonly string _extendedDescription;

        public BoardServerException(string message, string extendedDescription) : base(message)
        {
            _extendedDescription = extendedDescription;
        }

        /// <summary>
        /// This chains to the other constructor, with the description found from the error code.
        /// </summary>
        public BoardServerException(string message, BoardErrorCodes errorCode) : this(message, BoardExceptionDescription.GetErrorDescription(errorCode))
        {
        }

        public string GetExtendedDescription()
        {
            return _extendedDescription;
        }
    }
}
