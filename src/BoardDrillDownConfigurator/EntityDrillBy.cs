/*
 * Holds one drill-by setting, an entity index plus an active flag, in a form that both
 * DataContract and XML serialization can read and write. Each setter stores its value and then
 * calls NotifyPropertyChanged from the base class with the property's name.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel;
using BoardBaseClasses;

namespace BoardDrillDownConfigurator
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.vendor.example/Schemas/")]
    [XmlRoot(Namespace = "http://schemas.vendor.example/Schemas/")]
    public class EntityDrillBy : BoardBindableClass
    {
        private int m_EntityIdx;
        [DataMember()]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlElementAttribute()]
        public int EntityIdx
        {
            get
            {
                return m_EntityIdx;
            }
            set
            {
                m_EntityIdx = value;
                // This runs on every assignment, even when the new value equals the old one,
                // because the setter does no comparison first.
                NotifyPropertyChanged("EntityIdx");
            }
        }

        private bool m_active;
        [XmlElementAttribute()]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DataMember()]
        public bool Active
        {
            get
            {
                return m_active;
            }
            set
            {
                m_active = value;
                NotifyPropertyChanged("Active");
            }
        }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object while
        /// deserializing.
        /// </summary>
        public EntityDrillBy()
        { }
        public EntityDrillBy(int EntityIdx, bool Active)
        {
            // Assigning through the properties rather than the fields means construction also
            // makes both NotifyPropertyChanged calls.
            this.EntityIdx = EntityIdx;
            this.Active = Active;
        }
    }
}
