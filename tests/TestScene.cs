/*
 * Builds a test scene folder on disk and returns the path of its scene.lcc. The meta and attrs are
 * built as JObjects. An optional callback gets the attrs last, so a caller can override any field
 * before it is written; TransitionTests uses this to set guid and name. The collision PLY and
 * poses.json are written only when their flags are on, and their attrs entries are added in the
 * same branch, so the attrs never name a file that was not written. The two .bin files are
 * zero-filled bytes of fixed length.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace LCC.Tests
{
    /// <summary>
    /// Writes a small scene folder as the tests need it: scene.lcc (the meta), data.bin, index.bin,
    /// attrs.lcp, extra.cfg, poses.json and a collision PLY. Coordinates are the scene's own: right
    /// handed, Z up; the floor is the square z = 0 from -5 to 5.
    /// </summary>
    public static class TestScene
    {
        public static string Make(string dir, Action<JObject> editAttrs = null, bool collision = true, bool poses = true)
        {
            Directory.CreateDirectory(dir);
            // The per-level counts, 2000 and 1000, add up to totalSplats 3000 across totalLevel 2.
            // The bounding box matches the 10 by 10 floor and is 3 high.
            var meta = new JObject
            {
                ["version"] = "5.0",
                ["name"] = Path.GetFileName(dir),
                ["source"] = "lcc",
                ["dataType"] = "splat",
                ["totalSplats"] = 3000,
                ["totalLevel"] = 2,
                ["cellLengthX"] = 5,
                ["cellLengthY"] = 5,
                ["splats"] = new JArray(2000, 1000),
                ["boundingBox"] = new JObject { ["min"] = new JArray(-5, -5, 0), ["max"] = new JArray(5, 5, 3) }
            };
            File.WriteAllText(Path.Combine(dir, "scene.lcc"), meta.ToString());
            File.WriteAllBytes(Path.Combine(dir, "data.bin"), new byte[64]);
            File.WriteAllBytes(Path.Combine(dir, "index.bin"), new byte[16]);
            var attrs = new JObject
            {
                ["version"] = "2.0",
                ["name"] = "Test scene " + Path.GetFileName(dir),
                ["guid"] = Guid.NewGuid().ToString(),
                ["sceneModified"] = "false",
                // The camera stands 3 m south of the centre at eye height, looking further south.
                ["spawnPoint"] = new JObject { ["position"] = new JArray(0, -3, 1.6), ["rotation"] = new JArray(0.70710678, 0, 0, 0.70710678) },
                ["role"] = new JObject
                {
                    ["position"] = new JArray(0, -2, 0), ["rotation"] = new JArray(0.70710678, 0, 0, 0.70710678),
                    ["cameraPosition"] = new JArray(0, -5, 2), ["cameraRotation"] = new JArray(0.70710678, 0, 0, 0.70710678)
                },
                ["transform"] = new JObject { ["position"] = new JArray(0, 0, 0), ["rotation"] = new JArray(0, 0, 0, 1), ["scale"] = new JArray(1, 1, 1) },
                ["clipBox"] = new JObject { ["type"] = "box", ["clipType"] = "out", ["obb"] = new JArray(0, 0, 1.5, 10, 10, 3, 0, 0, 0, 1) },
                ["annotation"] = new JObject { ["marks"] = new JArray() },
            };
            // With collision off, no collider entry is written and no PLY exists, so the scene has
            // no mesh to collide with.
            if (collision)
            {
                attrs["collider"] = new JObject { ["simpleMesh"] = new JObject { ["type"] = "ply", ["path"] = "collision.ply" } };
                WriteFloorPly(Path.Combine(dir, "collision.ply"));
            }
            if (poses)
            {
                attrs["poses"] = new JObject { ["path"] = "poses.json" };
                // Three poses at ts 0, 1 and 2, going from (0, 0) to (1, 1) to (2, 1), each at the
                // fixed height Pose adds.
                var pose = new JObject { ["poses"] = new JArray(Pose(0, 0, 0), Pose(1, 1, 0), Pose(2, 2, 1)) };
                File.WriteAllText(Path.Combine(dir, "poses.json"), pose.ToString());
            }
            // The callback runs after every default and optional entry is in place, so it can
            // replace or remove any of them.
            editAttrs?.Invoke(attrs);
            // Formatting.None writes attrs.lcp as one line of JSON, unlike the indented scene.lcc
            // above.
            File.WriteAllText(Path.Combine(dir, "attrs.lcp"), attrs.ToString(Newtonsoft.Json.Formatting.None));
            File.WriteAllText(Path.Combine(dir, "extra.cfg"), "{\"allRender\":false,\"endLOD\":1,\"VSync\":true}");
            return Path.Combine(dir, "scene.lcc");
        }

        /// <summary>
        /// Every pose has height 1.5 and the identity rotation (0, 0, 0, 1); only the time and the
        /// x and y position vary.
        /// </summary>
        private static JObject Pose(float ts, float x, float y)
        {
            return new JObject { ["ts"] = ts, ["T"] = new JArray(x, y, 1.5f), ["R"] = new JArray(0, 0, 0, 1) };
        }

        /// <summary>The floor, two triangles, as an ascii PLY.</summary>
        public static void WriteFloorPly(string path)
        {
            var sb = new StringBuilder();
            // The header declares 4 float vertices and 2 faces, whose index lists use a uchar
            // count followed by int indices.
            sb.Append("ply\nformat ascii 1.0\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\n");
            sb.Append("element face 2\nproperty list uchar int vertex_indices\nend_header\n");
            // The vertices are the corners in order from (-5, -5, 0). Faces 0-1-2 and 0-2-3 split
            // the square along one diagonal, and each face line starts with its count of 3.
            sb.Append("-5 -5 0\n5 -5 0\n5 5 0\n-5 5 0\n3 0 1 2\n3 0 2 3\n");
            File.WriteAllText(path, sb.ToString(), Encoding.ASCII);
        }

        /// <summary>
        /// Invariant culture makes the decimal separator a point on any machine locale.
        /// </summary>
        public static string F(float value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
