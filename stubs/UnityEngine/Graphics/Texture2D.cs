// Stand-in for UnityEngine.Texture2D (the Unity engine is not available here).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
    }
}
