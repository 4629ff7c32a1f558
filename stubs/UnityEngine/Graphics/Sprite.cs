// Stand-in for UnityEngine.Sprite (the Unity engine is not available here): a rectangle of a
// texture with a pivot.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit;
        private Vector4 m_Border;

        private Sprite() { }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;
        /// <summary>Left, bottom, right, top, in pixels.</summary>
        public Vector4 border => m_Border;
        public Bounds bounds => new Bounds(new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f),
            new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f));

        /// <summary>pivot is relative to the rect (0..1); pixelsPerUnit defaults to 100.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            if (texture == null) throw new System.ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new System.ArgumentException("Could not create sprite: the rect is outside the texture");
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
                m_Border = border,
                name = texture.name,
            };
        }
    }
}
