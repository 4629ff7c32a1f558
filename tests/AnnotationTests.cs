using System;
using System.IO;
using System.Linq;
using DordaTra.LCC.App;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace LCC.Tests
{
    public class AnnotationTests : IDisposable
    {
        private const string Item = "m_MarkItemViewRoot/m_MarkItemTemplate";
        // The spawn rotation: the camera stands 3 m from the centre looking along -y.
        private static readonly JArray Level = new JArray(0.70710678, 0, 0, 0.70710678);
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        [Fact]
        public void MarksAreListedAndOpeningOneMovesTheCameraShowsItsImageAndOpensItsLink()
        {
            // The scene is moved by (1, 2, 0) and turned 90 degrees about z; the link mark gives
            // its view as Euler angles, the same view as the image mark's quaternion.
            OpenScene(a => a["transform"] = new JObject
                {
                    ["position"] = new JArray(1, 2, 0), ["rotation"] = new JArray(0, 0, 0.70710678, 0.70710678), ["scale"] = new JArray(1, 1, 1)
                },
                Mark(1, "Picture", new JArray(0, -6, 1), m => m["medias"] = Media("image", "media/pic.png")),
                Mark(2, "", new JArray(0, -6, 1)),
                Mark(3, "Site", new JArray(0, -6, 1), m => { m.Remove("viewRotation"); m["viewEuler"] = new JArray(90, 0, 0); m["link"] = "http://127.0.0.1/site"; }));
            // The list starts folded: only the unfold button shows; unfolding shows the list in its place.
            Assert.DoesNotContain(Item, _runner.Screen());
            _runner.Input("click mark_view/m_UnfoldRoot/m_UnfoldBtn");
            string screen = _runner.Screen();
            Assert.DoesNotContain("m_UnfoldBtn", screen);
            Assert.Contains(Item + "/m_TitleTMP \"Picture\"", screen);
            Assert.Contains(Item + "/m_TitleTMP \"" + LocalizationManager.GetTranslation("MARK_NO_TITLE") + "\"", screen);
            Assert.Contains(Item + "/m_TitleTMP \"Site\"", screen);

            _runner.Input("click mark_view/" + Item + "/m_SelectBtn");
            // View position (1, -1, 1.5), turned and moved: (2, 3, 1.5), shown at (2, 1.5, 3).
            Assert.True(Vector3.Distance(new Vector3(2f, 1.5f, 3f), AppMgr.Instance.CameraPos) < 1e-3f, AppMgr.Instance.CameraPos.ToString());
            Assert.Contains("m_ViewPanelRoot/m_ImgRoot/m_ViewMainImg [image 40x20]", _runner.Screen());
            var rotation = AppMgr.Instance.CameraRotation;

            _runner.Input("click mark_view/" + Item + "#3/m_SelectBtn", "click mark_view/m_ViewPanelRoot/m_LinkRoot/m_LinkBtn");
            Assert.True(Quaternion.Angle(rotation, AppMgr.Instance.CameraRotation) < 0.1f);
            Assert.Equal(new[] { "http://127.0.0.1/site" }, Application.HostOpenedUrls);
            Assert.Contains("minimized", _runner.Screen());

            // Folding hides the list and brings the unfold button back.
            _runner.Input("click mark_view/m_RightRoot/m_FoldoutBtn");
            Assert.DoesNotContain(Item, _runner.Screen());
            Assert.Contains("m_UnfoldRoot/m_UnfoldBtn [button]", _runner.Screen());

            _runner.Input("click tool_bar_view/m_MarkTgl");
            Assert.Null(UIMgr.Instance.GetView<MarkView>());
            _runner.Input("click tool_bar_view/m_MarkTgl", "click mark_view/m_UnfoldRoot/m_UnfoldBtn");
            Assert.Equal(4, _runner.Screen().Split(Item + "/m_TitleTMP").Length);
        }

        [Fact]
        public void AVideoMarkPlaysWithItsProgressPausesAndBackStopsIt()
        {
            OpenScene(null, Mark(1, "Clip", new JArray(0, -6, 1), m => m["medias"] = Media("video", "media/clip.mp4")));
            _runner.Input("click mark_view/m_UnfoldRoot/m_UnfoldBtn", "click mark_view/" + Item + "/m_SelectBtn");
            _runner.Run(1f);
            var video = UIMgr.Instance.GetView<MarkView>().GetComponentInChildren<VideoPlayer>();
            var slider = UIMgr.Instance.GetView<MarkView>().GetComponentInChildren<Slider>();
            // One second of the four the MP4 header gives.
            Assert.InRange(slider.value, 0.2f, 0.3f);

            _runner.Input("click mark_view/m_ViewPanelRoot/m_VideoPlayerRoot/m_PauseBtn");
            _runner.Run(0.5f);
            Assert.False(video.isPlaying);
            Assert.InRange(slider.value, 0.2f, 0.3f);
            _runner.Input("click mark_view/m_ViewPanelRoot/m_VideoPlayerRoot/m_PlayBtn");
            _runner.Run(0.5f);
            Assert.InRange(slider.value, 0.3f, 0.45f);

            _runner.Input("click mark_view/m_ViewBackBtn");
            Assert.False(video.isPlaying);
            Assert.Equal(0d, video.time);
            Assert.DoesNotContain("m_ViewPanelRoot", _runner.Screen());
        }

        [Fact]
        public void MarkersAreScaledByDistanceHiddenBehindOrFarAndAHoveredMarkerOpensOnClick()
        {
            OpenScene(null,
                Mark(1, "Near", new JArray(0, -6, 1)), Mark(2, "Mid", new JArray(0, -20, 1)),
                Mark(3, "Behind", new JArray(0, 6, 1)), Mark(4, "Far", new JArray(0, -40, 1)));
            var markers = UnityEngine.Object.FindObjectsOfType<MarkPointItem>().Where(m => m.MarkData != null).ToDictionary(m => m.MarkData.title);
            // 3 m away: full size; 17 m: (30 - 17) / 20; behind the camera or beyond 30 m: none.
            Assert.Equal(1f, markers["Near"].transform.localScale.x, 2);
            Assert.Equal(0.65f, markers["Mid"].transform.localScale.x, 2);
            Assert.Equal(0f, markers["Behind"].transform.localScale.x);
            Assert.Equal(0f, markers["Far"].transform.localScale.x);

            // The mouse goes over the near marker, where its canvas shows it.
            var point = markers["Near"].GetComponentInChildren<Hover>().transform;
            var screenPoint = UIMgr.Instance.UiCamera.WorldToScreenPoint(point.position);
            _runner.Input("mouse " + TestScene.F(screenPoint.x) + " " + TestScene.F(screenPoint.y));
            Assert.Contains("m_MarkPointItemTemplate/m_TitleBgImg/m_TitleTMP \"Near\"", _runner.Screen());
            Assert.DoesNotContain("m_TitleBgImg/m_TitleTMP \"Mid\"", _runner.Screen());
            Assert.Equal(1.2f, point.localScale.x, 3);
            Assert.EndsWith("icon_text_hover", point.Find("m_PointImg").GetComponent<Image>().sprite.name);

            _runner.Input("click mark_view/m_MarkPointRoot/m_MarkPointItemTemplate/m_Root/m_PointItemTemplate");
            Assert.Contains("m_ViewPanelRoot/m_ContentRoot/m_TitleTMP \"Near\"", _runner.Screen());
        }

        /// <summary>Opens a scene with these marks from the command line, once its mark view is open.</summary>
        private void OpenScene(Action<JObject> editAttrs, params JObject[] marks)
        {
            string dir = _runner.NewFolder("marks");
            string scene = TestScene.Make(dir, a =>
            {
                a["annotation"]["marks"] = new JArray(marks);
                editAttrs?.Invoke(a);
            }, collision: false, poses: false);
            Directory.CreateDirectory(Path.Combine(dir, "media"));
            using (var png = File.Create(Path.Combine(dir, "media/pic.png")))
            {
                new StbImageWriteSharp.ImageWriter().WritePng(new byte[40 * 20 * 3], 40, 20, StbImageWriteSharp.ColorComponents.RedGreenBlue, png);
            }
            File.WriteAllBytes(Path.Combine(dir, "media/clip.mp4"), Mp4(4));
            _runner.Start(scene);
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<MarkView>() != null));
            _runner.Run(0.2f);
        }

        private static JObject Mark(int id, string title, JArray markPosition, Action<JObject> edit = null)
        {
            var mark = new JObject
            {
                ["id"] = id, ["title"] = title, ["description"] = "about " + title, ["markPosition"] = markPosition,
                ["viewPosition"] = new JArray(id, -1, 1.5), ["viewRotation"] = Level
            };
            edit?.Invoke(mark);
            return mark;
        }

        private static JArray Media(string type, string path) => new JArray(new JObject { ["mediaName"] = "m", ["mediaType"] = type, ["path"] = path });

        /// <summary>An MP4 of only its header: a movie box whose mvhd gives the length in seconds.</summary>
        private static byte[] Mp4(int seconds)
        {
            var mvhd = new byte[8 + 100];
            byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            Be(mvhd.Length).CopyTo(mvhd, 0);
            "mvhd"u8.ToArray().CopyTo(mvhd, 4);
            Be(1000).CopyTo(mvhd, 8 + 12);
            Be(seconds * 1000).CopyTo(mvhd, 8 + 16);
            return Be(8 + mvhd.Length).Concat("moov"u8.ToArray()).Concat(mvhd).ToArray();
        }
    }
}
