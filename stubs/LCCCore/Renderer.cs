// Stand-in for the splat renderer SDK's Renderer (namespace LCCCore). It draws nothing; it reads
// the scene's meta, checks the scene's files and loads them (calling back on a later frame), gives
// the meta bounding box, hits that box and the collision mesh with rays, and keeps every render
// setting as readable state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Buffers.Binary;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TinyplyCSharp;
using UnityEngine;

namespace LCCCore
{
    public class Renderer : IDisposable
    {
        private readonly LCCManager _manager;
        private readonly Transform _transform;
        private int _loadId;

        internal Renderer(LCCManager manager, Transform transform)
        {
            _manager = manager;
            _transform = transform;
        }

        /// <summary>The scene object this renderer draws under (its transform places the data).</summary>
        public Transform transform => _transform;

        // ---- loaded scene ----
        public bool IsLoaded { get; private set; }
        public bool IsLoading { get; private set; }
        public string LoadedPath { get; private set; }
        public SplatMeta Meta { get; private set; }
        public SourceType SourceType { get; private set; } = SourceType.None;
        public DataType DataType { get; private set; } = DataType.None;
        /// <summary>For a loaded PLY: its vertex count and their bounds (object space).</summary>
        public int PlyVertexCount { get; private set; }
        public Bounds PlyBounds { get; private set; }

        // ---- settings, kept as they were set ----
        public bool IsRenderAll { get; private set; }
        public int StartLod { get; private set; }
        public int EndLod { get; private set; } = -1;
        public int MaxSplats { get; private set; } = 10000000;
        public float MaxDistance { get; private set; }
        public float RaycastDelta { get; private set; }
        public RenderMode RenderMode { get; private set; } = RenderMode.Quad;
        public bool EnvironmentEnabled { get; private set; }
        public bool CrackRepair { get; private set; }
        /// <summary>The graphics API asked for (a UnityEngine.Rendering.GraphicsDeviceType), null until set.</summary>
        public Enum GraphicsAPI { get; private set; }
        public bool ClipMode { get; private set; }
        public List<DataMix> Clip { get; } = new List<DataMix>();
        public bool ColliderEnabled { get; private set; }
        public Vector3? LastVFXPosition { get; private set; }
        public int LastVFXType { get; private set; }

        /// <summary>Reads the meta of a .lcc file (or, for a .ply, of its _lccdata/meta.lcc, else of the PLY itself).</summary>
        public bool GetMeta(string path, out SplatMeta meta)
        {
            meta = null;
            try
            {
                meta = ReadMeta(path, out _);
                return meta != null;
            }
            catch (Exception ex)
            {
                Debug.LogError("LCCCore: cannot read the meta of " + path + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Loads the scene at path (.lcc with data.bin and index.bin beside it, or .ply) and calls
        /// onLoaded on a later frame. A newer Load replaces a pending one, whose callback is dropped.
        /// A failed load is logged and does not call back.
        /// </summary>
        public void Load(string path, PlatformType platformType, Action onLoaded)
        {
            int id = ++_loadId;
            IsLoading = true;
            var read = Task.Run(() => ReadScene(path));
            _manager.StartCoroutine(FinishLoad(id, path, read, onLoaded));
        }

        private IEnumerator FinishLoad(int id, string path, Task<LoadResult> read, Action onLoaded)
        {
            yield return null;
            while (!read.IsCompleted) yield return null;
            if (id != _loadId) yield break;
            IsLoading = false;
            if (read.IsFaulted)
            {
                var ex = read.Exception.GetBaseException();
                Debug.LogError("LCCCore: cannot load " + path + ": " + ex.Message);
                yield break;
            }
            var r = read.Result;
            LoadedPath = path;
            Meta = r.Meta;
            SourceType = r.Source;
            DataType = r.Data;
            PlyVertexCount = r.PlyCount;
            PlyBounds = r.PlyBounds;
            IsLoaded = true;
            Debug.Log("LCCCore: loaded " + path + " (" + SourceType + ", " + DataType + ", " + SplatCount + " splats)");
            onLoaded?.Invoke();
        }

        /// <summary>Splats of LOD 0 of the loaded scene.</summary>
        public long SplatCount => Meta?.splats != null && Meta.splats.Length > 0 ? Meta.splats[0] : Meta?.totalSplats ?? 0;

        public void Dispose()
        {
            _loadId++;
            IsLoading = false;
            IsLoaded = false;
            Meta = null;
            LoadedPath = null;
            SourceType = SourceType.None;
            DataType = DataType.None;
            Clip.Clear();
            ClipMode = false;
        }

        public SourceType GetSourceType() => SourceType;

        public DataType GetDataType() => DataType;

        /// <summary>The meta bounding box of the loaded scene, in object space (zero when nothing is loaded).</summary>
        public void GetBounds(out Vector3 max, out Vector3 min)
        {
            if (!TryGetBox(out min, out max))
            {
                min = max = Vector3.zero;
            }
        }

        private bool TryGetBox(out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.zero;
            if (!IsLoaded) return false;
            var box = Meta?.boundingBox;
            if (box?.min != null && box.max != null && box.min.Length >= 3 && box.max.Length >= 3)
            {
                min = new Vector3(box.min[0], box.min[1], box.min[2]);
                max = new Vector3(box.max[0], box.max[1], box.max[2]);
                return true;
            }
            if (PlyVertexCount > 0)
            {
                min = PlyBounds.min;
                max = PlyBounds.max;
                return true;
            }
            return false;
        }

        private Matrix4x4 LocalToWorld => _transform ? _transform.localToWorldMatrix : Matrix4x4.identity;

        /// <summary>
        /// Hits the scene's bounding box, placed by the renderer's transform: where the ray enters
        /// it, or, from inside, where it leaves it (the far wall).
        /// </summary>
        public bool Raycast(Ray ray, out HitResult hit, float maxDistance = 300f)
        {
            hit = default;
            if (!TryGetBox(out var min, out var max)) return false;
            var toLocal = LocalToWorld.inverse;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            // The parameter t is the same in both spaces, and is the world distance (direction normalized).
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tNear = Mathf.Max(tNear, t1);
                tFar = Mathf.Min(tFar, t2);
            }
            if (tNear > tFar || tFar < 0f) return false;
            float t = tNear >= 0f ? tNear : tFar;
            if (t > maxDistance) return false;
            hit.hitPos = ray.origin + ray.direction * t;
            hit.distance = t;
            return true;
        }

        /// <summary>Hits the collision mesh the program built (see CollisionQuery).</summary>
        public bool RaycastMesh(Ray ray, out HitResult hit)
        {
            return RaycastMesh(ray, out hit, out _, float.PositiveInfinity);
        }

        /// <summary>As RaycastMesh; bounds is the world box of the collision mesh (empty when there is none).</summary>
        public bool RaycastMesh(Ray ray, out HitResult hit, out Bounds bounds, float maxDistance = 70f)
        {
            hit = default;
            var tris = CollisionQuery.MeshTriangles(out bounds);
            if (tris == null || !CollisionQuery.Raycast(tris, ray, maxDistance, out float t)) return false;
            hit.hitPos = ray.GetPoint(t);
            hit.distance = t;
            return true;
        }

        /// <summary>
        /// Tests the sphere against the collision mesh, or, when there is none, the faces of the
        /// loaded scene's bounding box; delta moves the sphere out of contact.
        /// </summary>
        public bool IntersectsSphere(Sphere sphere, out Vector3 delta)
        {
            delta = Vector3.zero;
            return sphere != null && CollisionQuery.PushSphere(CollisionTriangles(), sphere.center, sphere.radius, out delta);
        }

        /// <summary>As IntersectsSphere, for a capsule.</summary>
        public bool IntersectsCapsule(Capsule capsule, out Vector3 delta)
        {
            delta = Vector3.zero;
            return capsule != null && CollisionQuery.PushCapsule(CollisionTriangles(), capsule.start, capsule.end, capsule.radius, out delta);
        }

        private Vector3[] CollisionTriangles()
        {
            var tris = CollisionQuery.MeshTriangles(out _);
            if (tris != null) return tris;
            return TryGetBox(out var min, out var max) ? CollisionQuery.BoxTriangles(min, max, LocalToWorld) : null;
        }

        /// <summary>The SDK has no collider of its own here: it answers false, so the program builds its mesh.</summary>
        public bool SetColliderEnable(bool enable)
        {
            ColliderEnabled = false;
            return false;
        }

        public void SetEnvironment(bool enable) => EnvironmentEnabled = enable;
        public void SwitchRenderMode(RenderMode mode) => RenderMode = mode;
        public void SetRenderAll(bool renderAll) => IsRenderAll = renderAll;
        public void SetStartLod(int lod) => StartLod = lod;
        public void SetEndLod(int lod) => EndLod = lod;
        public void SetRaycastDelta(float delta) => RaycastDelta = delta;
        public void SetMaxSplats(int maxSplats) => MaxSplats = maxSplats;
        public void SetMaxDistance(float maxDistance) => MaxDistance = maxDistance;
        public void SetCrack(bool on) => CrackRepair = on;

        /// <summary>Takes a UnityEngine.Rendering.GraphicsDeviceType (any enum is kept as given).</summary>
        public void SetGraphicsAPI(Enum graphicsDeviceType) => GraphicsAPI = graphicsDeviceType;

        public void TriggerVFX(Vector3 position, int vfxType)
        {
            LastVFXPosition = position;
            LastVFXType = vfxType;
        }

        public void SetClip(List<DataMix> mixes)
        {
            Clip.Clear();
            if (mixes != null) Clip.AddRange(mixes);
            ClipMode = true;
        }

        public void QuitClipMode()
        {
            ClipMode = false;
            Clip.Clear();
        }

        // ---- reading the files (on a worker thread for Load) ----

        private class LoadResult
        {
            public SplatMeta Meta;
            public SourceType Source;
            public DataType Data;
            public int PlyCount;
            public Bounds PlyBounds;
        }

        private static LoadResult ReadScene(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("empty path");
            if (path.StartsWith("http:") || path.StartsWith("https:")) throw new NotSupportedException("remote scenes are not read here");
            if (!File.Exists(path)) throw new FileNotFoundException("no such file", path);
            var result = new LoadResult();
            if (IsPly(path))
            {
                var ply = PlyInfo.Read(path);
                result.PlyCount = ply.Count;
                result.PlyBounds = ply.Bounds;
                result.Meta = ReadMeta(path, out _);
                result.Source = SourceType.PLY;
                result.Data = ParseDataType(result.Meta.dataType, ply.IsSplat ? DataType.Splat : DataType.PointCloud);
                return result;
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            var missing = new List<string>();
            foreach (var name in new[] { "data.bin", "index.bin" })
                if (!File.Exists(Path.Combine(dir, name))) missing.Add(name);
            if (missing.Count > 0) throw new FileNotFoundException("missing " + string.Join(",", missing) + " beside " + path);
            result.Meta = ReadMeta(path, out _);
            result.Source = ParseSourceType(result.Meta.source, SourceType.SOURCE_TYPE_XG);
            result.Data = ParseDataType(result.Meta.dataType, DataType.Splat);
            return result;
        }

        private static bool IsPly(string path) => path.EndsWith(".ply", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The meta JSON at path. A .ply (or the missing "&lt;name&gt;_lccdata/meta.lcc" of one) takes
        /// the meta.lcc of its _lccdata folder when present, else a meta made from its vertices.
        /// </summary>
        private static SplatMeta ReadMeta(string path, out string plyPath)
        {
            plyPath = null;
            string full = Path.GetFullPath(path);
            string metaPath = full;
            if (IsPly(full))
            {
                plyPath = full;
                metaPath = Path.Combine(Path.GetDirectoryName(full), Path.GetFileNameWithoutExtension(full) + "_lccdata", "meta.lcc");
            }
            else if (!File.Exists(full) && Path.GetFileName(full) == "meta.lcc")
            {
                string folder = Path.GetFileName(Path.GetDirectoryName(full));
                if (folder.EndsWith("_lccdata"))
                {
                    string name = folder.Substring(0, folder.Length - "_lccdata".Length);
                    string parent = Path.GetDirectoryName(Path.GetDirectoryName(full));
                    plyPath = File.Exists(Path.Combine(parent, name + ".ply")) ? Path.Combine(parent, name + ".ply") : Path.Combine(parent, name + ".PLY");
                }
            }
            if (File.Exists(metaPath))
            {
                var meta = JsonConvert.DeserializeObject<SplatMeta>(File.ReadAllText(metaPath));
                if (meta == null) throw new InvalidDataException(metaPath + " holds no meta");
                return meta;
            }
            if (plyPath == null || !File.Exists(plyPath)) throw new FileNotFoundException("no such file", metaPath);
            var ply = PlyInfo.Read(plyPath);
            Vector3 min = ply.Bounds.min, max = ply.Bounds.max;
            return new SplatMeta
            {
                name = Path.GetFileNameWithoutExtension(plyPath),
                source = "ply",
                dataType = ply.IsSplat ? "splat" : "pointcloud",
                totalSplats = ply.Count,
                totalLevel = 1,
                splats = new[] { ply.Count },
                // One cell over the whole extent.
                cellLengthX = max.x - min.x,
                cellLengthY = max.y - min.y,
                boundingBox = new BoundingBox { min = new[] { min.x, min.y, min.z }, max = new[] { max.x, max.y, max.z } },
            };
        }

        internal static SourceType ParseSourceType(string text, SourceType fallback)
        {
            if (string.IsNullOrWhiteSpace(text)) return fallback;
            text = text.Trim();
            if (int.TryParse(text, out int n)) return Enum.IsDefined(typeof(SourceType), n) ? (SourceType)n : fallback;
            if (Enum.TryParse(text, true, out SourceType named)) return named;
            string t = text.ToLowerInvariant();
            if (t.Contains("ply")) return SourceType.PLY;
            if (t.Contains("mesh") || t.Contains("obj")) return SourceType.MESH;
            if (t.Contains("lcc") || t.Contains("xg")) return SourceType.SOURCE_TYPE_XG;
            return fallback;
        }

        internal static DataType ParseDataType(string text, DataType fallback)
        {
            if (string.IsNullOrWhiteSpace(text)) return fallback;
            text = text.Trim().Replace("_", string.Empty).Replace(" ", string.Empty);
            if (int.TryParse(text, out int n)) return Enum.IsDefined(typeof(DataType), n) ? (DataType)n : fallback;
            if (Enum.TryParse(text, true, out DataType named)) return named;
            return text.ToLowerInvariant().StartsWith("point") ? DataType.PointCloud : fallback;
        }

        /// <summary>Vertex count and bounds of a PLY, read once per file version.</summary>
        private class PlyInfo
        {
            public int Count;
            public Bounds Bounds;
            public bool IsSplat;

            private static readonly object s_Lock = new object();
            private static (string path, DateTime time, long length, PlyInfo info) s_Last;

            static PlyInfo()
            {
                Host.HostReset += () => { lock (s_Lock) s_Last = default; };
            }

            public static PlyInfo Read(string path)
            {
                var file = new FileInfo(path);
                lock (s_Lock)
                {
                    if (s_Last.info != null && s_Last.path == file.FullName && s_Last.time == file.LastWriteTimeUtc && s_Last.length == file.Length) return s_Last.info;
                }
                var info = new PlyInfo();
                using (var stream = new MemoryStream(File.ReadAllBytes(path)))
                {
                    var ply = new PlyFile();
                    ply.ParseHeader(stream);
                    var vertex = ply.GetElements().Find(e => e.Name == "vertex") ?? throw new InvalidDataException(path + " has no vertex element");
                    info.IsSplat = vertex.Properties.Exists(p => p.Name == "f_dc_0" || p.Name == "scale_0" || p.Name == "opacity");
                    var xyz = ply.RequestPropertiesFromElement("vertex", new List<string> { "x", "y", "z" }) ?? throw new InvalidDataException(path + " has no x, y, z");
                    ply.Read(stream);
                    info.Count = xyz.Count;
                    byte[] buf = xyz.Buffer.Get();
                    int stride = PlyHelper.PropertyTable[xyz.T].Stride;
                    for (int i = 0; i < xyz.Count; i++)
                    {
                        var v = new Vector3(Value(buf, (i * 3) * stride, xyz.T), Value(buf, (i * 3 + 1) * stride, xyz.T), Value(buf, (i * 3 + 2) * stride, xyz.T));
                        if (i == 0) info.Bounds = new Bounds(v, Vector3.zero);
                        else info.Bounds.Encapsulate(v);
                    }
                }
                lock (s_Lock) s_Last = (file.FullName, file.LastWriteTimeUtc, file.Length, info);
                return info;
            }

            private static float Value(byte[] b, int at, TinyplyCSharp.Type t)
            {
                var s = b.AsSpan(at);
                switch (t)
                {
                    case TinyplyCSharp.Type.INT8: return (sbyte)b[at];
                    case TinyplyCSharp.Type.UINT8: return b[at];
                    case TinyplyCSharp.Type.INT16: return BinaryPrimitives.ReadInt16LittleEndian(s);
                    case TinyplyCSharp.Type.UINT16: return BinaryPrimitives.ReadUInt16LittleEndian(s);
                    case TinyplyCSharp.Type.INT32: return BinaryPrimitives.ReadInt32LittleEndian(s);
                    case TinyplyCSharp.Type.UINT32: return BinaryPrimitives.ReadUInt32LittleEndian(s);
                    case TinyplyCSharp.Type.FLOAT64: return (float)BinaryPrimitives.ReadDoubleLittleEndian(s);
                    default: return BinaryPrimitives.ReadSingleLittleEndian(s);
                }
            }
        }
    }
}
