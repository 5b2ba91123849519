using System;

namespace TelriVio
{
    /// <summary>
    /// Screen template viewer screen list entity
    /// </summary>
    public class ScreenTemplateViewerScreenListEntity
    {
        #region Members
        private Guid _guid;
        private string _name;
        #endregion

        #region Properties
        /// <summary>
        /// Guid property
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// Name property
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Screen Template Viewer Screen List Entity constructor
        /// </summary>
        /// <param name="guid">GUID</param>
        /// <param name="name">Name</param>
        public ScreenTemplateViewerScreenListEntity(Guid guid, string name)
        {
            this.Guid = guid;
            this.Name = name;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// To string overload
        /// </summary>
        /// <returns>Name</returns>
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
