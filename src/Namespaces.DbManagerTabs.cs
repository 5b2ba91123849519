// Namespaces that the DB Manager tabs' files import but that hold none of the types those files use.
namespace BoardClientLibrary.Managers.LogManager { }
namespace ViewModelUtils { }
namespace TelriVio.ViewObjects { }
namespace BoardSharedStructures.Globalization { }
namespace Jallelin.Shared.Expressions { }
namespace Jallelin.Win32 { }
namespace TelriVio.DataBinding { }
namespace BoardUISharedServices.ContextForwarders { }
namespace TelriVio.Common.Messages { }
namespace BoardProcedures.PMG { }
namespace BoardUITestBed { }
namespace BoardOptions.Configurator { }
