using UnityEngine;

namespace DordaTra.Common.PostEffect
{
    /// <summary>
    /// The magnifier's lens: while workable, it hands its zoom, hole radius, edge softness, offset
    /// and the mouse position to its material, which the magnifying image draws the camera frame
    /// through.
    /// </summary>
    public class HoleEffect : MonoBehaviour
    {
        public float zoomFactor = 2f;
        public float holeRadius = 0.1f;
        public float edgeFactor = 0.01f;
        public Vector2 offset;
        public bool workable;

        private Material _mat;

        public Material mat => _mat ?? (_mat = new Material(Shader.Find("Hidden/HoleEffect")));

        private void LateUpdate()
        {
            if (!workable)
            {
                return;
            }
            Vector3 mouse = Input.mousePosition;
            mat.SetFloat("_ZoomFactor", zoomFactor);
            mat.SetFloat("_HoleRadius", holeRadius);
            mat.SetFloat("_EdgeFactor", edgeFactor);
            mat.SetVector("_Offset", new Vector4(offset.x, offset.y, 0f, 0f));
            mat.SetVector("_MousePosition", new Vector4(mouse.x / Screen.width, mouse.y / Screen.height, 0f, 0f));
        }
    }
}
