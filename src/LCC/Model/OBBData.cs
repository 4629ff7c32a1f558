/*
 * Holds oriented bounding boxes as flat float arrays of at least ten values: position at 0–2,
 * scale at 3–5 and rotation quaternion x, y, z, w at 6–9.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DordaTra.LCC.Model
{
    public class OBBInfo
    {
        public List<OBBData> ObbDatas;
    }
    public class OBBData
    {
        public float[] obb;
        
        public Vector3 GetPosition()
        {
            return new Vector3(obb[0], obb[1], obb[2]);
        }

        public Vector3 GetScale()
        {
            return new Vector3(obb[3], obb[4], obb[5]);
        }

        public Quaternion GetRotation()
        {
            return new Quaternion(obb[6], obb[7], obb[8], obb[9]);
        }
    }
}
