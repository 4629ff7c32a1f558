// Stand-in for UnityEngine.Sprite (the Unity engine is not available here).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
