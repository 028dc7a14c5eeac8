// Stand-in for namespaces the game only imports (TouchScript.Gestures, UnityEngine.SocialPlatforms):
// a namespace needs a type to be seen from another assembly.
namespace TouchScript.Gestures
{
    public abstract class Gesture { }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform { }
}
