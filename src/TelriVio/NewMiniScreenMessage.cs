/*
 * Immutable message that carries a mini-screen name together with the toolbox control and client
 * filters it belongs to; all three are set in the constructor and exposed read-only.
 * NewMiniScreenDialog sends it with the text box contents as the name.
 */
using BoardSharedStructures;
using BoardUtilities;
using ViewModelUtils;

namespace TelriVio

{
    public class NewMiniScreenMessage : Message
    {
        #region Fields

        private readonly string mName;
        private readonly IBoardToolboxControlWithLayout mControl;
        private readonly ClientFilters mFilters;

        #endregion

        #region Properties

        public string Name
        {
            get { return mName; }
        }

        public IBoardToolboxControlWithLayout Control
        {
            get { return mControl; }
        }
        public ClientFilters Filters
        {
            get { return mFilters; }
        }
        #endregion

        #region Constructor

        public NewMiniScreenMessage(string name, IBoardToolboxControlWithLayout pControl, ClientFilters pFilters)
        {

            // The name is kept as passed, so blank or untrimmed input reaches receivers unchanged.
            mName = name;
            mControl = pControl;
            mFilters = pFilters;
        }

        #endregion

    }
}
