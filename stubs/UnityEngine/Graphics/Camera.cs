// Stand-in for UnityEngine.Camera (the Unity engine is not available here).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }
}
