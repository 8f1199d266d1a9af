// Stands in for namespaces the code only imports (using lines): each exists with one internal placeholder.
namespace BestHTTP { internal static class NamespacePlaceholder { } }
namespace SimpleJson { internal static class NamespacePlaceholder { } }
namespace SmartLocalization { internal static class NamespacePlaceholder { } }
namespace I2.Loc { internal static class NamespacePlaceholder { } }
namespace FOOM { internal static class NamespacePlaceholder { } }
namespace Restifizer.RestServiceAPI { internal static class NamespacePlaceholder { } }
namespace DG.Tweening.FixSpeed { internal static class NamespacePlaceholder { } }
namespace UnityEngine.SceneManagement { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Serialization { internal static class NamespacePlaceholder { } }
