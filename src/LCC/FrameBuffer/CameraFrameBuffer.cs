using UnityEngine;

namespace DordaTra.LCC.FrameBuffer
{
    /// <summary>
    /// When frameBufferable is set, each rendered frame is also copied into camereTexture.
    /// </summary>
    public class CameraFrameBuffer : MonoBehaviour
    {
        private bool _frameBufferable;

        public bool frameBufferable
        {
            get => _frameBufferable;
            set
            {
                // This early return keeps repeated sets from allocating or releasing the texture
                // again.
                if (_frameBufferable == value) return;
                _frameBufferable = value;
                if (_frameBufferable && camereTexture == null)
                {
                    // Sized to the screen at enable time only. A later resize is not followed.
                    camereTexture =
                        RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.Default);
                }
                else
                {
                    if (camereTexture)
                    {
                        RenderTexture.ReleaseTemporary(camereTexture);
                    }
                    camereTexture = null;
                }
            }
        }
        
        public RenderTexture camereTexture { get; private set; }

        private void OnDestroy()
        {
            if (camereTexture)
            {
                RenderTexture.ReleaseTemporary(camereTexture);
            }
        }

        /// <summary>
        /// Copies to dest on every frame, so the camera still shows output whether buffering is on
        /// or off.
        /// </summary>
        private void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            if (frameBufferable)
            {
                Graphics.Blit(src, camereTexture);
            }

            Graphics.Blit(src, dest);
        }
    }
}
