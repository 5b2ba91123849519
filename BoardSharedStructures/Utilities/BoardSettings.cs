using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace BoardSharedStructures
{
    /// <summary>Where the client keeps its settings and logs.</summary>
    public abstract class BoardSettings
    {
        /// <summary>The folder in the user's application data that holds the settings files and the error log.</summary>
        public static string BasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelriVio");
    }

    /// <summary>
    /// Settings kept as an XML file (named after the class) in BasePath.
    /// </summary>
    public abstract class BoardSettings<T> : BoardSettings, INotifyPropertyChanged where T : BoardSettings<T>, new()
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private static string PathOf()
        {
            return Path.Combine(BasePath, typeof(T).Name + ".xml");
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
                Directory.CreateDirectory(BasePath);
                using (var stream = File.Create(PathOf()))
                    new XmlSerializer(typeof(T)).Serialize(stream, this);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                if (!ignoreErrors)
                    throw new BoardClientException("Cannot save the settings: " + ex.Message, ex);
            }
        }

        /// <summary>Puts back the values last saved, dropping the changes made since.</summary>
        public void ResetPendingChanges()
        {
            var saved = Load();
            foreach (var property in typeof(T).GetProperties())
                if (property.CanWrite && property.CanRead && property.GetIndexParameters().Length == 0 && !Attribute.IsDefined(property, typeof(XmlIgnoreAttribute)))
                {
                    property.SetValue(this, property.GetValue(saved));
                    NotifyPropertyChanged(property.Name);
                }
        }
    }
}
