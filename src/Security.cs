// Delegates of the security panels' events, and namespaces their files import that hold none of the types they use.
using System.Collections.ObjectModel;
using BoardSharedStructures.Security;

namespace TelriVio
{
    public delegate void ProfileRenamed(string oldProfileName, string newProfileName);

    public delegate void ProfileDeleted(string profileName);

    public delegate void ProfilesUpdatedDelegate(ObservableCollection<BoardSecurityProfile> profiles);
}

namespace TelriVio.RequestManagementPanel { }
namespace BoardSharedStructures.Events { }
namespace BoardUtilities.Security { }
namespace BoardClientBase { }
