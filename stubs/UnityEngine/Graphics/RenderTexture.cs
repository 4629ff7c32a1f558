// Stand-in for UnityEngine.RenderTexture (the Unity engine is not available here).
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
    }
}
