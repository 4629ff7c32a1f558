/*
 * Copies each frame the camera renders into a screen-sized temporary render texture while
 * frameBufferable is on, and passes the frame on to the destination either way. The texture comes
 * from Unity's temporary pool when capture is switched on. It is returned when capture is switched
 * off or the component is destroyed.
 */
using UnityEngine;

namespace DordaTra.LCC.FrameBuffer
{
    /// <summary>
    /// When frameBufferable is set, each rendered frame is also copied into cameraTexture.
    /// </summary>
    public class CameraFrameBuffer : MonoBehaviour
    {
        private bool _frameBufferable;

        public bool frameBufferable
        {
            get => _frameBufferable;
            set
            {
                if (_frameBufferable == value) return;
                _frameBufferable = value;
                if (_frameBufferable && cameraTexture == null)
                {
                    // The size is taken from Screen when capture is switched on. A later
                    // resolution change does not resize this texture.
                    cameraTexture =
                        RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.Default);
                }
                else
                {
                    if (cameraTexture)
                    {
                        RenderTexture.ReleaseTemporary(cameraTexture);
                    }
                    cameraTexture = null;
                }
            }
        }
        
        public RenderTexture cameraTexture { get; private set; }

        private void OnDestroy()
        {
            if (cameraTexture)
            {
                RenderTexture.ReleaseTemporary(cameraTexture);
            }
        }

        private void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            if (frameBufferable)
            {
                // The copy happens before the pass-through blit, so cameraTexture holds the
                // unprocessed source frame.
                Graphics.Blit(src, cameraTexture);
            }

            // This blit always runs, so the image still reaches its destination when capture is
            // off.
            Graphics.Blit(src, dest);
        }
    }
}
