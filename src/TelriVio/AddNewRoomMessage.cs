/*
 * Immutable message that pairs a room name with a Guid identifier; both values are fixed in the
 * constructor and exposed only through read-only properties.
 */
using System;
using ViewModelUtils;

namespace TelriVio

{
    public class AddNewRoomMessage : Message
    {
        #region Fields

        private readonly string mName;
        private readonly Guid mID;

        #endregion

        #region Properties

        public string Name
        {
            get { return mName; }
        }

        public Guid ID
        {
            get { return mID; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Stores both arguments as given, with no null or empty check on the name.
        /// </summary>
        public AddNewRoomMessage(string pName, Guid pId)
        {
            mID = pId;
            mName = pName;
        }

        #endregion
    }
}
