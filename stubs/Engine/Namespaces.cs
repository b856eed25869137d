// Stand-in for namespaces of the in-house engine that the game imports but takes nothing from.
namespace DRARAVAN.Collections.Generic { static class Namespace { } }
namespace DRARAVAN.Collections.Queues { static class Namespace { } }
namespace DRARAVAN.Net.GamerServices { static class Namespace { } }
namespace DRARAVAN.Net.Messages { static class Namespace { } }
namespace DRARAVAN.Profiling { static class Namespace { } }
namespace DRARAVAN.Services { static class Namespace { } }
