using System;
using System.IO;
using System.Xml.Serialization;

namespace BoardSharedStructures
{
    /// <summary>
    /// Settings kept as an XML file in the user's application data folder.
    /// </summary>
    public abstract class BoardSettings<T> where T : BoardSettings<T>, new()
    {
        /// <summary>The folder that holds the settings files.</summary>
        public static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelriVio");

        private static string PathOf()
        {
            return Path.Combine(Folder, typeof(T).Name + ".xml");
        }

        /// <summary>Reads the settings file; a missing or unreadable file gives the defaults.</summary>
        public static T Load()
        {
            try
            {
                if (File.Exists(PathOf()))
                    using (var stream = File.OpenRead(PathOf()))
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (InvalidOperationException)
            {
            }
            return new T();
        }

        /// <summary>Writes the settings file. A failure is reported as a BoardClientException unless ignoreErrors is set.</summary>
        public void Save(bool ignoreErrors)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                using (var stream = File.Create(PathOf()))
                    new XmlSerializer(typeof(T)).Serialize(stream, this);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                if (!ignoreErrors)
                    throw new BoardClientException("Cannot save the settings: " + ex.Message, ex);
            }
        }
    }
}
