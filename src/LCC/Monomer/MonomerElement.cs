/*
 * Draws one oriented box as a wireframe of twelve LineRenderers. Position and Rotation move the
 * root transform. Setting Size computes the eight corners from the root's current local-to-world
 * matrix and writes them into the line end points, so Size must be set after the pose. MonomerMgr
 * follows that order. Show and reset only toggle the root's active state.
 */
using UnityEngine;

namespace DordaTra.LCC.Monomer
{

    public class MonomerElement : MonoBehaviour
    {
        public int Index { get; set; }
        [SerializeField]
        private Transform m_Root;
        public Transform Root => m_Root;

        [SerializeField]
        private LineRenderer[] _lineRenderers;
        public Color Color
        {
            set
            {
                // Unity's Renderer.material gives each renderer its own material instance, so the
                // colour does not spread to other objects that share the original material.
                foreach (LineRenderer lineRenderer in _lineRenderers)
                {
                    lineRenderer.material.SetColor("_Color", value);
                }
            }
        }

        public Vector3 Position
        {
            set => m_Root.position = value;
            get => m_Root.position;
        }
        public Quaternion Rotation
        {
            set => m_Root.rotation = value;
            get => m_Root.rotation;
        }

        /// <summary>
        /// Starts at (1,1,1), but no corners or lines are filled until Size is assigned for the
        /// first time.
        /// </summary>
        private Vector3 _size=new Vector3(1,1,1);
        /// <summary>
        /// Corner buffer that is reused on each Size set. Indices 0-3 form the -z face and 4-7 the
        /// +z face, each ordered top-left, top-right, bottom-right, bottom-left in x and y.
        /// </summary>
        private Vector3[] _points=new Vector3[8];
        public Vector3 Size
        {
            get => _size;
            set
            {
                // Size holds half extents, so a size of (1,2,3) spans 2 by 4 by 6 before the
                // root's transform is applied.
                _size = value;
                _points[0] = new Vector3(-_size.x, _size.y, -_size.z);
                _points[1] = new Vector3(_size.x, _size.y, -_size.z);
                _points[2] = new Vector3(_size.x, -_size.y, -_size.z);
                _points[3] = new Vector3(-_size.x, -_size.y, -_size.z);

                _points[4] = new Vector3(-_size.x, _size.y, _size.z);
                _points[5] = new Vector3(_size.x, _size.y, _size.z);
                _points[6] = new Vector3(_size.x, -_size.y, _size.z);
                _points[7] = new Vector3(-_size.x, -_size.y, _size.z);

                // Uses the root's full matrix, so its scale also multiplies the half extents. For
                // example, size (1,1,1) with root scale 2 puts corners 2 units from the centre on
                // each axis.
                _points[0] = m_Root.localToWorldMatrix.MultiplyPoint(_points[0]);
                _points[1] = m_Root.localToWorldMatrix.MultiplyPoint(_points[1]);
                _points[2] = m_Root.localToWorldMatrix.MultiplyPoint(_points[2]);
                _points[3] = m_Root.localToWorldMatrix.MultiplyPoint(_points[3]);
                _points[4] = m_Root.localToWorldMatrix.MultiplyPoint(_points[4]);
                _points[5] = m_Root.localToWorldMatrix.MultiplyPoint(_points[5]);
                _points[6] = m_Root.localToWorldMatrix.MultiplyPoint(_points[6]);
                _points[7] = m_Root.localToWorldMatrix.MultiplyPoint(_points[7]);

                // part shifts line ends along world axes, not the root's axes. At 0, every line
                // meets the corners exactly.
                float part=0f;

                _lineRenderers[0].SetPosition(0, _points[0]+new Vector3(-part,0f,0));
                _lineRenderers[0].SetPosition(1, _points[1] + new Vector3(part, 0f, 0));

                _lineRenderers[1].SetPosition(0, _points[1] + new Vector3(0, part, 0));
                _lineRenderers[1].SetPosition(1, _points[2] + new Vector3(0, -part, 0));

                _lineRenderers[2].SetPosition(0, _points[2] + new Vector3(part, 0f, 0));
                _lineRenderers[2].SetPosition(1, _points[3] + new Vector3(-part, 0f, 0));

                _lineRenderers[3].SetPosition(0, _points[3] + new Vector3(0, -part, 0));
                _lineRenderers[3].SetPosition(1, _points[0] + new Vector3(0, part, 0));

                _lineRenderers[4].SetPosition(0, _points[0] + new Vector3(0,0, -part));
                _lineRenderers[4].SetPosition(1, _points[4] + new Vector3(0, 0, part));

                _lineRenderers[5].SetPosition(0, _points[1] + new Vector3(0, 0, -part));
                _lineRenderers[5].SetPosition(1, _points[5] + new Vector3(0,0, part));

                _lineRenderers[6].SetPosition(0, _points[2] + new Vector3(0,0, -part));
                _lineRenderers[6].SetPosition(1, _points[6] + new Vector3(0, 0, part));

                _lineRenderers[7].SetPosition(0, _points[3] + new Vector3(0,0, part));
                _lineRenderers[7].SetPosition(1, _points[7] + new Vector3(0,0,-part));

                _lineRenderers[8].SetPosition(0, _points[4] + new Vector3(-part, 0f, 0));
                _lineRenderers[8].SetPosition(1, _points[5] + new Vector3(part, 0f, 0));

                _lineRenderers[9].SetPosition(0, _points[5] + new Vector3(0, part, 0));
                _lineRenderers[9].SetPosition(1, _points[6] + new Vector3(0, -part, 0));

                _lineRenderers[10].SetPosition(0, _points[6] + new Vector3(part, 0f, 0));
                _lineRenderers[10].SetPosition(1, _points[7] + new Vector3(-part, 0f, 0));

                _lineRenderers[11].SetPosition(0, _points[7] + new Vector3(0, -part, 0));
                _lineRenderers[11].SetPosition(1, _points[4] + new Vector3(0, part, 0));
            }
        }

        void Start()
        {

        }

        public void ShowElement()
        {
            // Shows and hides by toggling m_Root's GameObject, which leaves this component's own
            // object untouched unless they are the same object.
            m_Root.gameObject.SetActive(true);
        }
        public void ResetElement()
        {
            // Only hides the box. Pose, size and colour stay as they were.
            m_Root.gameObject.SetActive(false);
        }
    }
}
