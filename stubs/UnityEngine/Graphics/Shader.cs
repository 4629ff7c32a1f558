// Stand-in for UnityEngine.Shader (the Unity engine is not available here).
namespace UnityEngine
{
    public class Shader : Object
    {
    }
}
