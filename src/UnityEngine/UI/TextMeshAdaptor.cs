/*
 * Resizes a background Image to fit a TextMeshPro text plus padding, optionally held at a minimum
 * size. Resizing runs in a coroutine at the end of the frame after OnEnable or ForceUpdate, and
 * only when the text differs from the last one adapted. AdaptedHandler then receives the new size.
 */
using System;
using System.Collections;
using I2.Loc;
using TMPro;

namespace UnityEngine.UI
{
    public class TextMeshAdaptor : MonoBehaviour
    {
        [SerializeField] private Vector2 m_Padding = new Vector2(50f,20f);
        [SerializeField] private Vector2 m_MinSize = new Vector2(100, 50);
        [SerializeField] private Image m_Img;
        [SerializeField] private TextMeshProUGUI m_TextMesh;
        [SerializeField] private Localize m_Localize;
        [SerializeField] private bool m_MinSizable;

        public event Action<Vector2> AdaptedHandler;
        private string _text;

        void Start()
        {
            if (m_Img == null)
            {
                m_Img = GetComponentInChildren<Image>();
            }

            if (m_TextMesh == null)
            {
                m_TextMesh = GetComponentInChildren<TextMeshProUGUI>();
            }
        }

        public void ForceUpdate()
        {
            // Coroutines cannot start on an inactive object; OnEnable adapts once it is activated.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            // The coroutine is started by name so it can be stopped by name, leaving at most one
            // pending run.
            StopCoroutine("AdaptorCoroutine");
            StartCoroutine("AdaptorCoroutine");
        }
        
        private void OnEnable()
        {
            StartCoroutine("AdaptorCoroutine");
        }

        private IEnumerator AdaptorCoroutine()
        {
            // Waits until the end of the frame so text set earlier in the same frame is measured.
            yield return new WaitForEndOfFrame();
            InternalAdaptor();
        }

        [ContextMenu("Adaptor")]
        void InternalAdaptor()
        {
            // Compares against the last adapted text, so a font or padding change with unchanged
            // text causes no resize.
            if (m_TextMesh.text != _text)
            {
                var sizeDelta = m_TextMesh.rectTransform.sizeDelta;
                //自适应
                if (m_TextMesh.GetComponent<ContentSizeFitter>() == null)
                {
                    // Without a ContentSizeFitter the preferred size is measured here; with one,
                    // the fitter-driven sizeDelta is used as is.
                    sizeDelta = m_TextMesh.GetPreferredValues(m_TextMesh.text);
                }

                sizeDelta += m_Padding;

                if (m_MinSizable)
                {
                    // E.g. text needing (20, 18) plus padding (50, 20) gives (70, 38), raised to
                    // the minimum (100, 50).
                    if (sizeDelta.x < m_MinSize.x)
                    {
                        sizeDelta.x = m_MinSize.x;
                    }

                    if (sizeDelta.y < m_MinSize.y)
                    {
                        sizeDelta.y = m_MinSize.y;
                    }
                }

                m_Img.rectTransform.sizeDelta = sizeDelta;

                _text = m_TextMesh.text;

                AdaptedHandler?.Invoke(sizeDelta);
            }
        }

        void OnDisable()
        {
        }
    }
}
