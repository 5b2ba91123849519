using System;

namespace BoardUtilities
{
    /// <summary>Objects kept as text (the serialized form, in base 64) to compare or store them.</summary>
    public static partial class SerializationHelper
    {
        public static string SerializeToString(object value)
        {
            if (value == null)
                return string.Empty;
            using (var stream = new System.IO.MemoryStream())
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, value);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }

}
