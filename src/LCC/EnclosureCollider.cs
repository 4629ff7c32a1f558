/*
 * Places five child transforms as a floor and four low walls around a given box, sizing them from
 * its extents. The box is fenced in from its bottom face up to m_Height.
 */
using UnityEngine;

namespace DordaTra.LCC
{
    public class EnclosureCollider : MonoBehaviour
    {
        [SerializeField] private float m_Height = 2.0f;
        [SerializeField] private Transform m_LeftCollider;
        [SerializeField] private Transform m_RightCollider;
        [SerializeField] private Transform m_ForwardCollider;
        [SerializeField] private Transform m_BackCollider;
        [SerializeField] private Transform m_BottomCollider;
        [SerializeField] private float m_ScaleRate = 10f;

        public void SetBounds(Bounds bounds)
        {
            // Example with center (0,3,0), size (20,6,40) and height 2: the left wall sits at
            // (-10,1,0) with scale (0.2,1,4), and the floor at (0,0,0) with scale (2,1,4).
            var center = bounds.center;
            // Results are written as local positions, so the bounds are taken in the parent's
            // space.
            var size = bounds.size;
            Debugger.Log($"center:{center},size:{size}");
            // left
            m_LeftCollider.transform.localPosition = center + new Vector3(-size.x / 2f, -size.y / 2f + m_Height / 2f, 0f);
            // Scales are world extents divided by m_ScaleRate. Side walls take wall height on x
            // and box depth on z, while forward and back walls take box width on x and wall height
            // on z.
            m_LeftCollider.transform.localScale = new Vector3(m_Height / m_ScaleRate, 1f, size.z / m_ScaleRate);
            
            // right
            m_RightCollider.transform.localPosition = center + new Vector3(size.x / 2f, -size.y / 2f + m_Height / 2f, 0f);
            m_RightCollider.transform.localScale = new Vector3(m_Height / m_ScaleRate, 1f, size.z / m_ScaleRate);
            
            // forward
            m_ForwardCollider.transform.localPosition = center + new Vector3(0f, -size.y / 2f + m_Height / 2f, -size.z / 2f);
            m_ForwardCollider.transform.localScale = new Vector3(size.x / m_ScaleRate, 1f, m_Height / m_ScaleRate);
            
            // back
            m_BackCollider.transform.localPosition = center + new Vector3(0f, -size.y / 2f + m_Height / 2f, size.z / 2f);
            m_BackCollider.transform.localScale = new Vector3(size.x / m_ScaleRate, 1f, m_Height / m_ScaleRate);
            
            // bottom
            m_BottomCollider.transform.localPosition = center - new Vector3(0f, size.y / 2f, 0f);
            m_BottomCollider.transform.localScale = new Vector3(size.x / m_ScaleRate, 1f, size.z / m_ScaleRate);
        }
    }
}
