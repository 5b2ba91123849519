// Namespaces that the first commit's files import but that hold none of the types those files use.
namespace BoardProcedures { }
namespace BoardApiContract { }
namespace BoardClientLibrary.Controls { }
namespace BoardUICommon.Controls { }
namespace BoardCommandSystem { }
namespace BoardSharedStructures.Exceptions { }
namespace BoardSharedStructures.ProtocolMessages { }
namespace TelriVio.Common { }
namespace BoardCommonUtilities { }
namespace BoardSharedStructures.ExtensionMethods { }
namespace BoardUtilities.Developer { }
namespace BoardApiContract.Wrapper { }
namespace BoardClientLibrary.Extensions { }
namespace BoardSharedStructures.Communication { }
