/*
 * Covers the data layer. ConfigData is saved, read back and has its config.ini moved.
 * LCCCtrlMgr.LoadLCCAtts parses attributes, including a missing file. ExtraConfig is loaded with
 * unset fields. MBinaryWriter and MBinaryReader are checked in both byte orders. The config and
 * attrs tests start the engine first.
 */
using System;
using System.IO;
using Dordatra.Common.Binary;
using DordaTra.LCC;
using DordaTra.LCC.Config;
using DordaTra.LCC.Model;
using Xunit;

namespace LCC.Tests
{
    public class DataLayerTests : IDisposable
    {
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        [Fact]
        public void ConfigDataRoundTripsAndMovesTheFileBesideTheProgram()
        {
            _runner.StartEngine();
            ConfigData.Instance.lccInfo.renderQuality = 3;
            ConfigData.Instance.sceneHistoryInfo.AddSceneHistoryData(new DordaTra.LCC.UI.Model.SceneHistoryData { scenePath = "/a/scene.lcc", sceneName = "A" });
            Assert.True(ConfigData.SaveConfigData());

            var read = ConfigData.GetConfigData();
            Assert.Equal(3, read.lccInfo.renderQuality);
            Assert.Equal("/a/scene.lcc", read.sceneHistoryInfo.GetAllSceneHistoryDatas()[0].scenePath);
            // Data that was just saved does not ask for the benchmark to be profiled again.
            Assert.False(read.NeedReProfileBenchmark());

            // A config.ini beside the program loses to the one already in persistentDataPath, and is deleted.
            string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");
            File.WriteAllText(beside, "{\"debug\":true}");
            // The file beside the program sets debug to true, but the result stays false because
            // the copy in persistentDataPath wins. The file beside it is removed anyway.
            Assert.False(ConfigData.GetConfigData().debug);
            Assert.False(File.Exists(beside));

            // With none in persistentDataPath it is moved there.
            File.Delete(Path.Combine(UnityEngine.Application.persistentDataPath, "config.ini"));
            File.WriteAllText(beside, "{\"debug\":true}");
            // The moved file holds only debug, yet the result still has a non-null lccInfo.
            var moved = ConfigData.GetConfigData();
            Assert.True(moved.debug);
            Assert.NotNull(moved.lccInfo);
            Assert.False(File.Exists(beside));
        }

        [Fact]
        public void AttrsAreReadAsLCCCtrlMgrReadsThemQuotedFalseIncluded()
        {
            _runner.StartEngine();
            var mgr = new UnityEngine.GameObject("LCCCtrlMgr").AddComponent<LCCCtrlMgr>();
            string dir = _runner.NewFolder("attrs");
            string path = Path.Combine(dir, "attrs.lcp");
            // sceneModified is the string "false" and must read as bool false. The clip box's obb
            // starts with 1,2,3, which shows up as the TRS matrix's translation column (1,2,3,1).
            File.WriteAllText(path, "{\"name\":\"Hall\",\"sceneModified\":\"false\",\"spawnPoint\":{\"position\":[1,2,3],\"rotation\":[0,0,0,1]},"
                + "\"transform\":{\"position\":[0,0,0],\"rotation\":[0,0,0,1],\"scale\":[2,2,2]},\"clipBox\":{\"type\":\"box\",\"obb\":[1,2,3,4,5,6,0,0,0,1]}}");
            var attrs = mgr.LoadLCCAtts(path);
            Assert.Equal("Hall", attrs.name);
            Assert.False(attrs.sceneModified);
            Assert.Equal(new[] { 1f, 2f, 3f }, attrs.spawnPoint.position);
            Assert.Equal(2f, attrs.transform.scale[1]);
            Assert.Equal(new UnityEngine.Vector4(1, 2, 3, 1), attrs.clipBox.GenerateTRS().GetColumn(3));

            // A file that is not there still gives attributes to work with.
            var missing = mgr.LoadLCCAtts(Path.Combine(dir, "none.lcp"));
            // A missing file yields an object with a non-null annotation and a null name, not null
            // itself.
            Assert.NotNull(missing.annotation);
            Assert.Null(missing.name);
        }

        [Fact]
        public void ExtraConfigKeepsUnsetValuesAtMinusOne()
        {
            string dir = _runner.NewFolder("extra");
            // Only three keys are given. allRenderSplatsCount and startLOD are absent and must
            // read as -1.
            File.WriteAllText(Path.Combine(dir, "extra.cfg"), "{\"allRender\":true,\"blockMaxSplatsCount\":500000,\"endLOD\":2}");
            Assert.True(ExtraConfig.Instance.TryLoadExtraConfigData(dir, out var data));
            Assert.True(data.allRender);
            Assert.Equal(500000, data.blockMaxSplatsCount);
            Assert.Equal(-1, data.allRenderSplatsCount);
            Assert.Equal(-1, data.startLOD);
            Assert.Equal(2, data.endLOD);
            // A folder without extra.cfg returns false and sets the out value to null.
            Assert.False(ExtraConfig.Instance.TryLoadExtraConfigData(_runner.NewFolder("none"), out var none));
            Assert.Null(none);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BinaryReaderReadsWhatTheWriterWrote(bool bigEndian)
        {
            var writer = new MBinaryWriter(bigEndian);
            writer.Write((short)-2);
            writer.Write((ushort)0xABCD);
            writer.Write(-123456);
            writer.Write(0xDEADBEEFu);
            writer.Write(-1234567890123L);
            writer.Write(0x0102030405060708UL);
            writer.Write(1.5f);
            writer.Write(-2.25);
            writer.WriteStringC("héllo");
            byte[] bytes = writer.ToArray();
            // The numbers take 40 bytes: 2+2+4+4+8+8+4+8. "héllo" is 6 bytes in UTF-8, and one
            // more byte follows it, giving 7.
            Assert.Equal(2 + 2 + 4 + 4 + 8 + 8 + 4 + 8 + 7, bytes.Length);
            // -2 as a short is 0xFFFE. Big-endian writes 0xFF first and little-endian writes 0xFE
            // first.
            Assert.Equal(bigEndian ? 0xFF : 0xFE, bytes[0]);

            // Values must be read in the order written and with the same byte-order flag as the
            // writer.
            var reader = new MBinaryReader(bytes, bigEndian);
            Assert.Equal(-2, reader.ReadInt16());
            Assert.Equal(0xABCD, reader.ReadUInt16());
            Assert.Equal(-123456, reader.ReadInt32());
            Assert.Equal(0xDEADBEEFu, reader.ReadUInt32());
            Assert.Equal(-1234567890123L, reader.ReadInt64());
            Assert.Equal(0x0102030405060708UL, reader.ReadUInt64());
            Assert.Equal(1.5f, reader.ReadSingle());
            Assert.Equal(-2.25, reader.ReadDouble());
            Assert.Equal("héllo", reader.ReadStringC());
        }
    }
}
