/*
 * Builds a rounded-rectangle mesh for a RawImage centred on the local origin: three rectangles
 * forming a cross plus a triangle fan at each corner. Every vertex gets its UV from its position
 * across the full rect, so the texture is mapped as on a plain rectangle and the corners just cut
 * it away.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class UIRoundedRawImage : RawImage
    {
        //圆角半径
        [SerializeField] private float m_Radius = 10;
        /// <summary>
        /// Triangles per corner arc; values below 1 are raised to 1 when the mesh is built.
        /// </summary>
        [SerializeField] private int m_TriangleNum = 6;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            float w = rectTransform.rect.width;
            float h = rectTransform.rect.height;
            float halfW = w / 2;
            float halfH = h / 2;

            if (m_Radius < 0) m_Radius = 0;
            // The corner radius is the width divided by m_Radius: w = 200 and m_Radius = 10 give
            // 20. An m_Radius of 0 makes the division infinite for a positive width, which the cap
            // below turns into halfW.
            float radius = w / m_Radius;

            if (radius > halfW)
            {
                radius = halfW;
            }

            if (radius < 0)
            {
                radius = 0;
            }

            if (m_TriangleNum <= 0) m_TriangleNum = 1;

            UIVertex vert = UIVertex.simpleVert;
            vert.color = color;
            //中心竖向两个点
            AddVert(new Vector2(-halfW, -halfH + radius), w, h, vh, vert);
            AddVert(new Vector2(-halfW, halfH - radius), w, h, vh, vert);
            AddVert(new Vector2(-halfW + radius, halfH - radius), w, h, vh, vert);
            AddVert(new Vector2(-halfW + radius, -halfH + radius), w, h, vh, vert);
            // Vertices 0-3 are the left strip between the two left corners, filled as two
            // triangles.
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(0, 2, 3);

            //两侧各一个面
            AddVert(new Vector2(-halfW + radius, -halfH), w, h, vh, vert);
            AddVert(new Vector2(-halfW + radius, halfH), w, h, vh, vert);
            AddVert(new Vector2(halfW - radius, halfH), w, h, vh, vert);
            AddVert(new Vector2(halfW - radius, -halfH), w, h, vh, vert);
            // Vertices 4-7 span the full height between x = -halfW+radius and halfW-radius, the
            // middle of the cross; vertices 8-11 then mirror the left strip on the right.
            vh.AddTriangle(4, 5, 6);
            vh.AddTriangle(4, 6, 7);
            AddVert(new Vector2(halfW - radius, -halfH + radius), w, h, vh, vert);
            AddVert(new Vector2(halfW - radius, halfH - radius), w, h, vh, vert);
            AddVert(new Vector2(halfW, halfH - radius), w, h, vh, vert);
            AddVert(new Vector2(halfW, -halfH + radius), w, h, vh, vert);
            vh.AddTriangle(8, 9, 10);
            vh.AddTriangle(8, 10, 11);

            // Stored in pairs per corner, bottom-left, top-left, top-right, bottom-right: the
            // arc's centre, then the edge point where that arc begins.
            List<Vector2> cornerPosList = new List<Vector2>();
            Vector2 cornerPos = new Vector2(-halfW + radius, -halfH + radius);
            Vector2 dir = new Vector2(-halfW, -halfH + radius);
            cornerPosList.Add(cornerPos);
            cornerPosList.Add(dir);
            cornerPos = new Vector2(-halfW + radius, halfH - radius);
            dir = new Vector2(-halfW + radius, halfH);
            cornerPosList.Add(cornerPos);
            cornerPosList.Add(dir);
            cornerPos = new Vector2(halfW - radius, halfH - radius);
            dir = new Vector2(halfW, halfH - radius);
            cornerPosList.Add(cornerPos);
            cornerPosList.Add(dir);
            cornerPos = new Vector2(halfW - radius, -halfH + radius);
            dir = new Vector2(halfW - radius, -halfH);
            cornerPosList.Add(cornerPos);
            cornerPosList.Add(dir);

            //四个角圆弧
            Vector2 arcPoint;
            // Angle per triangle: with m_TriangleNum = 6 each step is PI/12 (15 degrees), so each
            // corner sweeps a quarter turn.
            float radian = (Mathf.PI / 2) / m_TriangleNum;
            List<float> startRadianList = new List<float>();
            // Start angles line up with each pair's edge point, e.g. PI for bottom-left, whose
            // edge point lies straight left of its centre; the sweep then ends at 3*PI/2, straight
            // below it.
            startRadianList.Add(Mathf.PI);
            startRadianList.Add(Mathf.PI / 2);
            startRadianList.Add(0);
            startRadianList.Add(Mathf.PI * 3 / 2);
            for (int i = 0; i < cornerPosList.Count; i += 2)
            {
                float startRadian = startRadianList[i / 2];
                AddVert(cornerPosList[i], w, h, vh, vert);
                // n is the index of the corner's centre vertex just added and k the index the next
                // vertex will take; each triangle (n, k, k+1) joins the centre to the previous and
                // the new arc point.
                int k = vh.currentVertCount;
                int n = vh.currentVertCount - 1;
                List<Vector2> pos = new List<Vector2>();
                for (int j = 0; j < m_TriangleNum; j++)
                {
                    startRadian += radian;
                    if (pos.Count == 0)
                    {
                        AddVert(cornerPosList[i + 1], w, h, vh, vert);
                    }
                    else
                    {
                        vert.position = pos[j - 1];
                        vert.uv0 = new Vector2(pos[j - 1].x + 0.5f, pos[j - 1].y + 0.5f);
                    }

                    arcPoint = new Vector2(cornerPosList[i].x + radius * Mathf.Cos(startRadian),
                        cornerPosList[i].y + radius * Mathf.Sin(startRadian));

                    // With 6 triangles per corner the mesh holds 12 + 4 * 8 = 44 vertices and 6 +
                    // 4 * 6 = 30 triangles.
                    AddVert(arcPoint, w, h, vh, vert);

                    vh.AddTriangle(n, k, (k + 1));
                    k += 1;
                    pos.Add(vert.position);
                }
            }
        }

        //计算UV
        protected Vector2[] GetTextureUVS(Vector2[] vhs, float tw, float th)
        {
            Vector2[] uvs = new Vector2[vhs.Length];
            for (int i = 0; i < uvs.Length; i++)
            {
                // Maps x from -tw/2..tw/2 and y from -th/2..th/2 onto 0..1, e.g. x = -50 with tw =
                // 200 gives 0.25.
                uvs[i] = new Vector2(vhs[i].x / tw + 0.5f, vhs[i].y / th + 0.5f);
            }

            return uvs;
        }

        protected void AddVert(Vector2 pos, float tw, float th, VertexHelper vh, UIVertex vert)
        {
            vert.position = pos;
            // vert is a struct copy, so setting its position and UV here does not change the
            // caller's vertex.
            vert.uv0 = GetTextureUVS(new Vector2[] {pos}, tw, th)[0];
            vh.AddVert(vert);
        }
    }
}
