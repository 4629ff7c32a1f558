// Stand-in for UnityEngine.Gizmos (the Unity engine is not available here): editor drawing,
// which a player never shows; rendering draws nothing here.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
