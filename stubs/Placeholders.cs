// Stand-ins for namespaces the game imports but uses nothing from (UniTask, Visual Scripting, Unity UI,
// UnityEvents, SceneManagement, Serialization): a namespace only exists if it holds a type.
namespace Cysharp.Threading.Tasks { internal static class Placeholder { } }
namespace Unity.VisualScripting { internal static class Placeholder { } }
namespace UnityEngine.UI { internal static class Placeholder { } }
namespace UnityEngine.Events { internal static class Placeholder { } }
namespace UnityEngine.SceneManagement { internal static class Placeholder { } }
namespace UnityEngine.Serialization { internal static class Placeholder { } }
