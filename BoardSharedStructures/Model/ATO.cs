using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace BoardUtilities
{
    /// <summary>A selector of a screen (a tuner): the database and the entity whose members it selects.</summary>
    public interface ITunerState
    {
        string DataBaseName { get; }
        int SelectedEntityIdx { get; }
    }

    public interface ITunerControl : ITunerState
    {
    }
}

namespace BoardSharedStructures
{
    /// <summary>How the members of an entity are made on the fly (ATO): whether users may insert or edit them, whether codes number themselves, the member proposed.</summary>
    public class ATOEntityConfigurationStructure
    {
        public string Name { get; set; }
        public int EntityIdx { get; set; }
        public string Database { get; set; }
        public int DefaultElementIdx { get; set; }
        public bool DefaultVisibility { get; set; } = true;
        public bool Insert { get; set; }
        public bool Edit { get; set; }
        public bool Incremental { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Entity Entity
        {
            get { return ServiceLocator.DataDictionaryService.GetDataDictionary(Database).Entities[EntityIdx]; }
        }
    }

    /// <summary>The ATO configurations by entity index. Kept as a list, so that it survives a copy through XAML; a missing entity gives null.</summary>
    public class ATOEntityConfigurationHashtable : Collection<ATOEntityConfigurationStructure>
    {
        public void Add(int entityIdx, ATOEntityConfigurationStructure configuration)
        {
            if (ContainsKey(entityIdx))
                throw new ArgumentException(string.Format("The entity {0} is configured already.", entityIdx));
            configuration.EntityIdx = entityIdx;
            Add(configuration);
        }

        public bool ContainsKey(int entityIdx)
        {
            return this.Any(c => c.EntityIdx == entityIdx);
        }

        public new ATOEntityConfigurationStructure this[int entityIdx]
        {
            get { return this.FirstOrDefault(c => c.EntityIdx == entityIdx); }
        }
    }

    /// <summary>A member to insert (or edit) in an entity, with the parents it goes under (new ones too).</summary>
    [Serializable]
    public class ATONewElement
    {
        public string DbName { get; set; }
        public int EntityIdx { get; set; }
        public Element ThisElement { get; set; }
        [XmlIgnore] public ATOEntityConfigurationStructure Configuration { get; set; }
        /// <summary>The server numbers the code.</summary>
        public bool AutoIncremental { get; set; }
        public List<ATONewElement> MoreAggElements { get; set; } = new List<ATONewElement>();

        [XmlIgnore]
        public Entity Entity
        {
            get { return ServiceLocator.DataDictionaryService.GetDataDictionary(DbName).Entities[EntityIdx]; }
        }
    }

}
