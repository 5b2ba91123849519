using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Markup;

namespace BoardUtilities
{
    /// <summary>Deep copies of the client's data objects.</summary>
    public static class Cloner
    {
        /// <summary>Copies a [Serializable] object graph; null gives null.</summary>
        public static T Clone<T>(this T source)
        {
            if (source == null)
                return default(T);
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>Copies an object through its XAML form, so only its public properties are kept; an object that copies itself (ICloneable) gives its own copy.</summary>
        public static T XamlClone<T>(this T source)
        {
            if (source == null)
                return default(T);
            if (source is System.ICloneable)
                return (T)((System.ICloneable)source).Clone();
            return (T)XamlReader.Parse(XamlWriter.Save(source));
        }
    }
}
