// Stand-in for the splat renderer SDK's data types (namespace LCCCore): enums, the scene meta of a
// .lcc file, clip masks, hit results and the collision shapes.
using System;
using UnityEngine;

namespace LCCCore
{
    public enum PlatformType { Native }

    /// <summary>Where the scene's data comes from: the scanner's own .lcc data, a PLY file or a mesh.</summary>
    public enum SourceType { None, SOURCE_TYPE_XG, PLY, MESH }

    public enum DataType { None, Splat, PointCloud, Mesh }

    public enum RenderMode { Quad, PointCloud }

    public enum ShapeType { Box }

    public enum SelectMode { Inside, Outside }

    public enum OperationMode { Union }

    /// <summary>
    /// The meta of a scene: the JSON of a .lcc file (or of a PLY's meta.lcc), read by
    /// Renderer.GetMeta. Field names are the JSON keys.
    /// </summary>
    public class SplatMeta
    {
        public string version;
        public string name;
        /// <summary>The data's origin, e.g. "lcc", "ply", "mesh" (or a SourceType name or number).</summary>
        public string source;
        /// <summary>"splat", "pointcloud" or "mesh" (or a DataType name or number).</summary>
        public string dataType;
        public long totalSplats;
        public int totalLevel;
        public float cellLengthX;
        public float cellLengthY;
        /// <summary>Splat count of each LOD, LOD 0 (the finest) first.</summary>
        public int[] splats;
        /// <summary>Axis-aligned box of the data, in the scene's own (object) space.</summary>
        public BoundingBox boundingBox;
    }

    public class BoundingBox
    {
        public float[] min;
        public float[] max;
    }

    /// <summary>A clip mask: a shape given by the inverse of its world matrix (unit shape in its local space).</summary>
    public class DataMix
    {
        public ShapeType type;
        public SelectMode mode;
        public Matrix4x4 invMat = Matrix4x4.identity;
        public OperationMode operation;
    }

    public struct HitResult
    {
        /// <summary>World position of the hit.</summary>
        public Vector3 hitPos;
        /// <summary>World distance from the ray's origin.</summary>
        public float distance;
    }

    /// <summary>A sphere in world space (a class: callers keep one and Set it before each query).</summary>
    public class Sphere
    {
        public Vector3 center;
        public float radius;

        public Sphere(Vector3 center, float radius) { Set(center, radius); }

        public void Set(Vector3 center, float radius)
        {
            this.center = center;
            this.radius = radius;
        }
    }

    /// <summary>A capsule in world space: the segment start-end swept by radius.</summary>
    public class Capsule
    {
        public Vector3 start;
        public Vector3 end;
        public float radius;

        public Capsule(Vector3 start, Vector3 end, float radius) { Set(start, end, radius); }

        public void Set(Vector3 start, Vector3 end, float radius)
        {
            this.start = start;
            this.end = end;
            this.radius = radius;
        }
    }
}
