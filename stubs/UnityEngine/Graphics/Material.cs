// Stand-in for UnityEngine.Material (the Unity engine is not available here).
namespace UnityEngine
{
    public class Material : Object
    {
    }
}
