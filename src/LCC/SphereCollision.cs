/*
 * Moves its object through the LCCCtrlMgr collision by testing a sphere of m_Radius at the target
 * position and adding the returned offset to the motion. Intersect tests the current position
 * alone.
 */
using LCCCore;
using UnityEngine;

namespace DordaTra.LCC
{
    public class SphereCollision : MonoBehaviour
    {
        [Header("半径")] 
        [SerializeField] private float m_Radius = 0.5f;
        
        /// <summary>
        /// One Sphere is kept and re-set before each query; Start gives it the real radius.
        /// </summary>
        private readonly Sphere _sphere = new Sphere(Vector3.zero, -1);

        // Start is called before the first frame update
        void Start()
        {
            _sphere.Set(transform.position, m_Radius);
        }

        /// <summary>
        /// 移动一段距离
        /// </summary>
        /// <param name="motion"></param>
        public void Move(Vector3 motion)
        {
            var endPos = transform.position + motion;
            _sphere.Set(endPos, m_Radius);
            // The test is made at the end point only, so the offset corrects where the object
            // lands rather than checking the path between.
            if (SingletonMono<LCCCtrlMgr>.Instance.IntersectsSphere(_sphere, out var motionOffset))
            {
                motion += motionOffset;
            }
        
            transform.position += motion;
        }

        /// <summary>
        /// 是否有交集
        /// </summary>
        /// <returns></returns>
        public bool Intersect()
        {
            _sphere.Set(transform.position, m_Radius);
            return SingletonMono<LCCCtrlMgr>.Instance.IntersectsSphere(_sphere, out var __);
        }

        // Update is called once per frame
        void Update() {}
    }
}
