using System;
using System.Windows.Media;
using BoardUtilities;

namespace BoardSharedStructures
{
    public static partial class ServiceLocator
    {
        public static IDataDictionaryService DataDictionaryService { get; set; }
        public static IBoardServerService BoardServerService { get; set; }
        public static IDialogService DialogService { get; set; }
    }

    /// <summary>The data dictionaries the client keeps, by database.</summary>
    public interface IDataDictionaryService
    {
        DataDictionary GetDataDictionary(string databaseName);
    }

    /// <summary>The server calls lower libraries make through the client.</summary>
    public partial interface IBoardServerService
    {
        /// <summary>An element of an entity; null when there is none of that index.</summary>
        Element GetElementByIdx(string databaseName, int entityIdx, int elementIdx);
    }

    /// <summary>The client's dialogs that lower libraries open.</summary>
    public partial interface IDialogService
    {
        /// <summary>Configures the block at that place of the layout; onOk runs when the user confirms.</summary>
        void ShowBlockWindow(int blockIndex, DataViewLayout layout, bool canUseMultiValueAlert, bool isOfficeAddIn, Action onOk);

        /// <summary>Lets the user pick an icon; answers with a message to the sender.</summary>
        void ShowSelectBoardIconDialog(Guid senderId, ImageBrush icon);

        /// <summary>Lets the user pick screens of the current capsule; answers with a message to the sender.</summary>
        void ShowOpenScreensDialog(Guid senderId, ScreenType screenType);

        /// <summary>Whether the capsule may be opened or edited: its password, asked unless it is remembered.</summary>
        bool CheckCapsulePassword(Capsule capsule, string title, SECURITYTOKENACTION action);
    }
}
