// Stand-in for namespaces of the in-house engine, and XNA's Storage (the engine's SaveManager saves), that the game imports but takes nothing from.
namespace DRARAVAN.Collections.Generic { static class Namespace { } }
namespace DRARAVAN.Collections.Queues { static class Namespace { } }
namespace DRARAVAN.Net.GamerServices { static class Namespace { } }
namespace DRARAVAN.Net.Messages { static class Namespace { } }
namespace DRARAVAN.Profiling { static class Namespace { } }
namespace DRARAVAN.Services { static class Namespace { } }
namespace Microsoft.Xna.Framework.Storage { static class Namespace { } }
