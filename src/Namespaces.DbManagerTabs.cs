// Namespaces that the DB Manager tabs' files import but that hold none of the types those files use.
namespace BoardClientLibrary.Managers.LogManager { }
namespace ViewModelUtils { }
namespace TelriVio.ViewObjects { }
namespace BoardSharedStructures.Globalization { }
