// Stand-in for the Unity engine: only the types that the plug-in and the game stand-in name.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public class GameObject
    {
    }

    public struct Vector3
    {
    }
}
