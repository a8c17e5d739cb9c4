// Namespaces the screens import that hold nothing the program uses.

namespace Excavation.Scripts.Rest.Modules { }
namespace ZenlatorSDK.Api { }
namespace Zenlator.FileManager { }
namespace Zenlator.SDK.Manager { }
namespace Zenlator.SDK.TrackingStrategy { }
