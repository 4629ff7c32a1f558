// Stand-in for UnityEngine.Mesh (the Unity engine is not available here).
namespace UnityEngine
{
    public class Mesh : Object
    {
    }
}
