// Namespaces named by using directives in this assembly's sources through which no type is used.
namespace Welbeza.WebServices.ALComponent { }
namespace Welbeza.ALInfrastructure { }
namespace Welbeza.Images { }
namespace Welbeza.XMLUtilAccess { }
namespace Welbeza.Utils { }
namespace SandBox { }
