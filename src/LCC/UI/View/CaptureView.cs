/*
 * Displays a captured screenshot texture and closes the view when given null. When the view is
 * destroyed, it destroys whatever texture is displayed, so an assigned texture should not be used
 * elsewhere afterwards.
 */
using TMPro;
using DordaTra.LCC.UI.Model;
using UnityEngine.UI;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.View
{
    public class CaptureView : BaseView
    {
        public const string PATH = "ui/capture/capture_view";

        [SerializeField] private RawImage m_CaptureImg;

        public static CaptureView OpenView()
        {
            return Open<CaptureView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;
        public Texture2D CaptureTexture
        {
            set
            {
                if (value == null)
                {
                    // The assignment below still runs after Close, which clears the image.
                    this.Close();
                }

                m_CaptureImg.texture = value;
            }
        }

        void Start()
        {
        }

        void OnDestroy()
        {
            //释放截图的Texture2D
            if (m_CaptureImg.texture)
            {
                Destroy(m_CaptureImg.texture);
            }
        }
    }
}
