// Namespaces that the Valet wizard's files import but that hold none of the types those files use.
namespace BoardSharedStructures.Infracubes.MetaData { }
namespace BoardSharedStructures.User { }
namespace BoardUtilities.Forms { }
namespace BoardUtilities.Utilities { }
namespace BoardClientLibrary.Properties { }
namespace TalviTec_CSharp.Properties { }
