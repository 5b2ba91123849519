// Namespaces that the SQL federator's and the connectors' files import but that hold none of the types those files use.
namespace TelriVio.FastTrack.Interface { }
namespace BoardSharedStructures.TaskAndProceduresClasses { }
namespace BoardClientLibrary.BoardBusinessClasses { }
namespace ScriptManager.Infrastructure { }
namespace BoardSharedStructures.SQLServer.Model { }
namespace BoardSharedStructures.Properties { }
namespace BoardSharedStructures.ServerCommunication { }
namespace BoardProcedures.Globalization { }
namespace BoardProcedures.Model { }
namespace TelriVio.Settings { }
namespace BoardControls.ListView.TreeView { }
namespace BoardServerInterface.ServerActions.Workspace { }
namespace BoardSharedStructures.CodeQuery { }
namespace BoardUtilities.Constants { }
