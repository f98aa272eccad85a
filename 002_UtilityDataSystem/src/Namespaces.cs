// Namespaces of the library that the game imports but takes nothing from in this build.

namespace Utility.UpdateSystem { }
namespace Utility.DispatchSystem { }
namespace Utility.BenchmarkSystem { }
namespace Utility.Geometry { }
namespace Utility.Extentions { }
namespace Utility.Extensions { }
namespace Utility.AttributeExtension { }
namespace Utility.DataSystem.Condition { }
namespace Exceptionx { }
namespace Helper { }
namespace ExcelToSO { }
namespace ExcelToSO.QueryLanguage { }
namespace InputSystem { }
namespace MapSystem { }
