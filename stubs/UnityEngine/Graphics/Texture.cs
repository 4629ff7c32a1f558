// Stand-in for UnityEngine.Texture (the Unity engine is not available here).
namespace UnityEngine
{
    public class Texture : Object
    {
    }
}
