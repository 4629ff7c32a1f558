// Stand-in for TriLib's loading pipeline (the TriLib library is not available here): a glTF/GLB
// model is read with SharpGLTF on a worker thread into plain data, then built into GameObjects,
// Meshes and Materials on the main thread over two later frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharpGLTF.Schema2;
using SharpGLTF.Validation;
using StbImageSharp;
using TriLibCore.Textures;
using UnityEngine;
using UnityEngine.Rendering;
using Material = UnityEngine.Material;
using Mesh = UnityEngine.Mesh;

namespace TriLibCore
{
    internal static class ModelLoading
    {
        /// <summary>What the worker reads: the model file's bytes, its name, and where the archive it came from holds its other files.</summary>
        internal sealed class Source
        {
            public byte[] Data;
            public string Name;
            public Func<string, byte[]> Local;
        }

        private sealed class NodeData
        {
            public string Name;
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
            public string MeshName;
            public List<PrimitiveData> Primitives = new List<PrimitiveData>();
            public List<NodeData> Children = new List<NodeData>();
        }

        private sealed class PrimitiveData
        {
            public Vector3[] Vertices;
            public Vector3[] Normals;
            public Vector2[] UV;
            public int[] Triangles;
            public int Material;
        }

        private sealed class ModelData
        {
            public string Name;
            public List<NodeData> Roots = new List<NodeData>();
            public List<(string name, Color color)> Materials = new List<(string, Color)>();
            public List<string> FailedTextures = new List<string>();
            public List<(string name, int width, int height)> LargeTextures = new List<(string, int, int)>();
            public List<(MeshRenderer renderer, int material)> Renderers = new List<(MeshRenderer, int)>();
        }

        // A 1x1 white PNG standing for a texture file that was not found, so the model still loads.
        private static readonly byte[] s_MissingTexture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");
        private static readonly string[] s_ImageExtensions = { "png", "jpg", "jpeg", "ktx2", "webp", "dds", "bmp", "tga", "gif" };

        // Loads of an earlier run (before the host cleared the engine) must not call back into a later one.
        private static int s_Generation;
        static ModelLoading() { Host.HostReset += () => s_Generation++; }

        /// <summary>
        /// Reads on a worker thread from now on; the next frame waits for it (simulated frames may run
        /// faster than the reading), builds the objects and calls onLoad; the frame after sets the
        /// materials and calls onMaterialsLoad. An error goes to onError instead.
        /// </summary>
        internal static AssetLoaderContext Start(AssetLoaderContext context, Func<Source> open)
        {
            // Only glTF and GLB are parsed, through SharpGLTF. TriLib reads FBX, OBJ, STL and
            // other formats with its own readers. A model that TriLib would load in those formats
            // ends in onError here.
            var read = Task.Run(() => Read(context, open()));
            Later(() =>
            {
                ModelData model;
                try { model = read.GetAwaiter().GetResult(); }
                catch (Exception e) { Fail(context, e); return; }
                Progress(context, 0.3f);
                Build(context, model);
            });
            return context;
        }

        /// <summary>Runs the action on the main thread in a later frame than this one (unless the host clears the engine first).</summary>
        private static void Later(Action action)
        {
            int generation = s_Generation, frame = Time.frameCount;
            SendOrPostCallback step = null;
            step = _ =>
            {
                if (generation != s_Generation) return;
                if (Time.frameCount == frame) UnitySynchronizationContext.Instance.Post(step, null);
                else action();
            };
            UnitySynchronizationContext.Instance.Post(step, null);
        }

        internal static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static void Progress(AssetLoaderContext context, float value) => context.OnProgress?.Invoke(context, value);

        private static void Fail(AssetLoaderContext context, Exception e)
        {
            var error = new ContextualizedError(e, context);
            if (context.OnError != null) context.OnError(error);
            else Debug.LogError("Could not load the model " + context.Filename + ": " + e);
        }

        // ------------------------------------------------------------ worker thread: glTF into plain data

        private static ModelData Read(AssetLoaderContext context, Source source)
        {
            var data = new ModelData { Name = Path.GetFileNameWithoutExtension(source.Name.Replace('\\', '/')) };
            var readContext = ReadContext.Create(uri => new ArraySegment<byte>(ReadExternal(context, source, uri, data)))
                .WithSettingsFrom(new ReadSettings { Validation = ValidationMode.TryFix });
            ModelRoot root;
            using (var stream = new MemoryStream(source.Data)) root = readContext.ReadSchema2(stream);

            foreach (var material in root.LogicalMaterials)
            {
                var channel = material.FindChannel("BaseColor") ?? material.FindChannel("Diffuse");
                var c = channel?.Color ?? System.Numerics.Vector4.One;
                data.Materials.Add((material.Name ?? "Material" + material.LogicalIndex, new Color(c.X, c.Y, c.Z, c.W)));
            }
            CheckImages(context, root, data);

            var meshes = new Dictionary<int, List<PrimitiveData>>();
            Func<SharpGLTF.Schema2.Mesh, List<PrimitiveData>> readMesh = mesh =>
            {
                if (meshes.TryGetValue(mesh.LogicalIndex, out var list)) return list;
                meshes[mesh.LogicalIndex] = list = mesh.Primitives.Select(ReadPrimitive).Where(p => p != null).ToList();
                return list;
            };
            var scene = root.DefaultScene ?? root.LogicalScenes.FirstOrDefault();
            var nodes = scene != null ? scene.VisualChildren : root.LogicalNodes.Where(n => n.VisualParent == null);
            // Only the node tree, meshes and material colours are taken from the model. Animations
            // and skins are not read, unlike TriLib, which imports them.
            foreach (var node in nodes) data.Roots.Add(ReadNode(node, readMesh));
            return data;
        }

        /// <summary>A file the model refers to: in its archive, from the texture mappers (textures), the external data mapper, then beside the model.</summary>
        private static byte[] ReadExternal(AssetLoaderContext context, Source source, string uri, ModelData data)
        {
            var name = Uri.UnescapeDataString(uri);
            var bytes = source.Local?.Invoke(name);
            if (bytes != null) return bytes;
            bool image = s_ImageExtensions.Contains(Utils.FileUtils.GetFileExtension(name));
            Stream stream = null;
            if (image && context.Options.TextureMappers != null)
            {
                foreach (var mapper in context.Options.TextureMappers)
                {
                    if (mapper != null && (stream = mapper.Map(context, name)) != null) break;
                }
            }
            if (stream == null && context.Options.ExternalDataMapper != null) stream = context.Options.ExternalDataMapper.Map(context, name, out _);
            if (stream != null)
            {
                using (stream) return ReadAll(stream);
            }
            var path = context.BasePath != null ? Path.Combine(context.BasePath, name) : null;
            if (path != null && File.Exists(path)) return File.ReadAllBytes(path);
            if (image)
            {
                data.FailedTextures.Add(name);
                return s_MissingTexture;
            }
            throw new FileNotFoundException("The file " + name + ", which the model refers to, was not found", name);
        }

        private static void CheckImages(AssetLoaderContext context, ModelRoot root, ModelData data)
        {
            foreach (var image in root.LogicalImages)
            {
                string name = image.Name;
                ImageInfo? info = null;
                try
                {
                    var content = image.Content;
                    if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(content.SourcePath)) name = Path.GetFileName(content.SourcePath);
                    using (var s = content.Open()) info = ImageInfo.FromStream(s);
                }
                catch (Exception) { }
                if (string.IsNullOrEmpty(name)) name = "Image" + image.LogicalIndex;
                if (info == null)
                {
                    data.FailedTextures.Add(name);
                    continue;
                }
                int max = context.Options.MaxTexturesResolution;
                if (max > 0 && (info.Value.Width > max || info.Value.Height > max)) data.LargeTextures.Add((name, info.Value.Width, info.Value.Height));
            }
        }

        private static NodeData ReadNode(Node node, Func<SharpGLTF.Schema2.Mesh, List<PrimitiveData>> readMesh)
        {
            var local = node.LocalTransform;
            System.Numerics.Vector3 t, s;
            System.Numerics.Quaternion r;
            if (local.IsSRT)
            {
                t = local.Translation; r = local.Rotation; s = local.Scale;
            }
            else if (!System.Numerics.Matrix4x4.Decompose(local.Matrix, out s, out r, out t))
            {
                // A matrix that does not decompose (a zero scale): keep its translation, hide the rest.
                t = local.Matrix.Translation; r = System.Numerics.Quaternion.Identity; s = System.Numerics.Vector3.Zero;
            }
            // glTF is right-handed, the engine left-handed: mirror X (positions, rotations, winding).
            var data = new NodeData
            {
                Name = string.IsNullOrEmpty(node.Name) ? "Node" + node.LogicalIndex : node.Name,
                Position = new Vector3(-t.X, t.Y, t.Z),
                Rotation = new Quaternion(r.X, -r.Y, -r.Z, r.W),
                Scale = new Vector3(s.X, s.Y, s.Z)
            };
            if (node.Mesh != null)
            {
                data.MeshName = string.IsNullOrEmpty(node.Mesh.Name) ? "Mesh" + node.Mesh.LogicalIndex : node.Mesh.Name;
                data.Primitives = readMesh(node.Mesh);
            }
            foreach (var child in node.VisualChildren) data.Children.Add(ReadNode(child, readMesh));
            return data;
        }

        /// <summary>
        /// A primitive keeps only positions, normals and the first UV set. Vertex colours, tangents
        /// and further UV sets, which TriLib imports, are dropped.
        /// </summary>
        private static PrimitiveData ReadPrimitive(MeshPrimitive primitive)
        {
            var positions = primitive.GetVertexAccessor("POSITION")?.AsVector3Array();
            if (positions == null || positions.Count == 0) return null;
            var triangles = primitive.GetTriangleIndices().ToList();
            if (triangles.Count == 0) return null; // points and lines
            var data = new PrimitiveData { Vertices = new Vector3[positions.Count], Triangles = new int[triangles.Count * 3], Material = primitive.Material?.LogicalIndex ?? -1 };
            for (int i = 0; i < positions.Count; i++) data.Vertices[i] = new Vector3(-positions[i].X, positions[i].Y, positions[i].Z);
            for (int i = 0; i < triangles.Count; i++)
            {
                data.Triangles[i * 3] = triangles[i].Item1;
                data.Triangles[i * 3 + 1] = triangles[i].Item3;
                data.Triangles[i * 3 + 2] = triangles[i].Item2;
            }
            var normals = primitive.GetVertexAccessor("NORMAL")?.AsVector3Array();
            if (normals != null && normals.Count == positions.Count)
            {
                data.Normals = new Vector3[normals.Count];
                for (int i = 0; i < normals.Count; i++) data.Normals[i] = new Vector3(-normals[i].X, normals[i].Y, normals[i].Z);
            }
            var uv = primitive.GetVertexAccessor("TEXCOORD_0")?.AsVector2Array();
            if (uv != null && uv.Count == positions.Count)
            {
                data.UV = new Vector2[uv.Count];
                for (int i = 0; i < uv.Count; i++) data.UV[i] = new Vector2(uv[i].X, 1f - uv[i].Y);
            }
            return data;
        }

        // ------------------------------------------------------------ main thread: objects, then materials

        private static void Build(AssetLoaderContext context, ModelData model)
        {
            try
            {
                var root = new GameObject(model.Name);
                context.RootGameObject = root;
                if (context.WrapperGameObject != null) root.transform.SetParent(context.WrapperGameObject.transform, false);
                foreach (var node in model.Roots) BuildNode(node, root.transform, model);
            }
            catch (Exception e)
            {
                if (context.RootGameObject != null) UnityEngine.Object.Destroy(context.RootGameObject);
                Fail(context, e);
                return;
            }
            Later(() => LoadMaterials(context, model));
            Progress(context, 0.6f);
            context.OnLoad?.Invoke(context);
        }

        private static void BuildNode(NodeData node, Transform parent, ModelData model)
        {
            var go = new GameObject(node.Name);
            var t = go.transform;
            t.SetParent(parent, false);
            t.localPosition = node.Position;
            t.localRotation = node.Rotation;
            t.localScale = node.Scale;
            if (node.Primitives.Count == 1)
            {
                AddMesh(go, node.MeshName, node.Primitives[0], model);
            }
            else
            {
                // No sub-meshes in this engine's Mesh: one child object per primitive.
                for (int i = 0; i < node.Primitives.Count; i++)
                {
                    var part = new GameObject(node.MeshName + "_" + i);
                    part.transform.SetParent(t, false);
                    AddMesh(part, node.MeshName + "_" + i, node.Primitives[i], model);
                }
            }
            foreach (var child in node.Children) BuildNode(child, t, model);
        }

        private static void AddMesh(GameObject go, string name, PrimitiveData primitive, ModelData model)
        {
            // A Mesh per object, even where glTF nodes share one, so that editing one model part leaves the others.
            var mesh = new Mesh { name = name };
            mesh.indexFormat = primitive.Vertices.Length > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.vertices = primitive.Vertices;
            if (primitive.UV != null) mesh.uv = primitive.UV;
            mesh.triangles = primitive.Triangles;
            if (primitive.Normals != null) mesh.normals = primitive.Normals;
            else mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            model.Renderers.Add((go.AddComponent<MeshRenderer>(), primitive.Material));
        }

        private static void LoadMaterials(AssetLoaderContext context, ModelData model)
        {
            // Each material gets only a name and its base colour, and no texture is created or
            // bound. TriLib builds textures from the model and assigns them to the materials it
            // creates.
            var materials = model.Materials.Select(m => new Material { name = m.name, color = m.color }).ToList();
            Material fallback = null;
            foreach (var (renderer, index) in model.Renderers)
            {
                if (renderer == null) continue;
                renderer.sharedMaterial = index >= 0 && index < materials.Count ? materials[index] : fallback ?? (fallback = new Material { name = "Default" });
            }
            foreach (var name in model.FailedTextures) TextureLoaders.RaiseLoadTextureFailed(name);
            foreach (var (name, width, height) in model.LargeTextures) TextureLoaders.RaiseOverMaxTexturesResolution(name, width, height);
            Progress(context, 1f);
            context.OnMaterialsLoad?.Invoke(context);
        }
    }
}
