/*
 * Generic base for drawable geometry components, where T is the subclass itself so Instance
 * returns the concrete type. Subclasses report their GeometryType, draw step by step until Draw
 * returns true, and set point positions by index.
 */
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.View
{
    public abstract class GeometryBase<T>: MonoBehaviour where T : GeometryBase<T>
    {
        public abstract GeometryType GeometryType { get; }
        public int GroupIndex { get; set; }

        [SerializeField] protected Transform m_Root;

        /// <summary>
        /// 绘制
        /// </summary>
        /// <returns>结束绘制返回true</returns>
        public abstract bool Draw();

        public abstract void SetPos(int index,Vector3 pos);

        /// <summary>
        /// Cached ID of the _MainTex shader property, so subclasses can set it without a string
        /// lookup.
        /// </summary>
        public static int MAIN_TEX = Shader.PropertyToID("_MainTex");

        public T Instance
        {
            get { return this as T; }
        }
    }
}
