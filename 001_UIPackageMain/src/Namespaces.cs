// Namespaces the game imports but takes nothing from.

namespace CardSystem { }
namespace ItemSystem { }
namespace DamageSystem { }
