// Stand-in for UnityEngine.UI's ScrollRect, ContentSizeFitter, ILayoutElement and LayoutRebuilder.
// There is no UI layout here beyond a content size fitter sizing its rect to its text's preferred
// size; a scroll rect keeps its normalized position.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>What a content size fitter reads: the preferred size of the element on its object (a text).</summary>
    public interface ILayoutElement
    {
        float preferredWidth { get; }
        float preferredHeight { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public Vector2 normalizedPosition { get { return m_NormalizedPosition; } set { m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); } }
        public float horizontalNormalizedPosition { get { return m_NormalizedPosition.x; } set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); } }
        public float verticalNormalizedPosition { get { return m_NormalizedPosition.y; } set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

        private void LateUpdate() => Fit();

        /// <summary>Sets the rect's size on each fitted axis to the preferred size of the element on this object.</summary>
        internal void Fit()
        {
            var element = GetComponent<ILayoutElement>();
            var rt = transform as RectTransform;
            if (element == null || rt == null) return;
            var size = rt.sizeDelta;
            if (m_HorizontalFit == FitMode.PreferredSize) size.x = element.preferredWidth;
            if (m_VerticalFit == FitMode.PreferredSize) size.y = element.preferredHeight;
            rt.sizeDelta = size;
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Applies the content size fitters of the rect and its children, children first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Rebuild(layoutRoot);
        }

        private static void Rebuild(Transform t)
        {
            foreach (Transform child in t) Rebuild(child);
            foreach (var fitter in t.GetComponents<ContentSizeFitter>())
            {
                if (fitter.isActiveAndEnabled) fitter.Fit();
            }
        }
    }
}
