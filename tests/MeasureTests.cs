using System;
using System.Linq;
using DordaTra.LCC;
using DordaTra.LCC.App;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using LCC.Player;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static LCC.Tests.TestScene;

namespace LCC.Tests
{
    public class MeasureTests : IDisposable
    {
        private const string Group = "measure_view/m_MeasurerMgr/m_MeasurerItemTemplate";
        private readonly ProgramRunner _runner = new ProgramRunner();
        // The point hit at the screen's centre (on the wall the camera faces), and 1 m to the
        // camera's right and up from it.
        private Vector3 _p0, _right, _up = Vector3.up;

        public void Dispose() => _runner.Dispose();

        private void OpenMeasure(Action<JObject> editAttrs = null)
        {
            _runner.Start(Make(_runner.NewFolder("scene"), editAttrs));
            Assert.True(_runner.RunUntil(() => LCCCtrlMgr.Instance.AlreadyLoaded && UIMgr.Instance.GetView<SceneLoadingView>() == null, 20f));
            Assert.True(LCCCtrlMgr.Instance.Raycast(new Vector3(960f, 540f, 0f), out _p0));
            _right = AppMgr.Instance.MainCamera.transform.right;
            _runner.Input("click tool_bar_view/m_MeatureBtn");
            _runner.Run(1f);
        }

        private static MeasurerMgr Mgr => UIMgr.Instance.GetView<MeasureView>().GetComponentInChildren<MeasurerMgr>();

        private static Vector3 OnScreen(Vector3 world) => AppMgr.Instance.MainCamera.WorldToScreenPoint(world);

        private static string Mouse(Vector3 screen, string rest = "") => $"mouse {F(screen.x)} {F(screen.y)} {rest}";

        private void Click(Vector3 world, string button = "left")
        {
            _runner.Input(Mouse(OnScreen(world), "down " + button), Mouse(OnScreen(world), "up " + button));
            _runner.Run(0.3f);
        }

        private void Finish(Vector3 world)
        {
            _runner.Input(Mouse(OnScreen(world)));
            _runner.Run(0.3f);
            Click(world, "right");
        }

        [Fact]
        public void DistanceAndAreaLabelsInTheChosenUnitWithCrosshairAndQuit()
        {
            OpenMeasure();
            _runner.Input(Mouse(new Vector3(300f, 200f, 0f)));
            _runner.Run(0.6f);
            // The crosshair follows the mouse, with the magnifier over the camera's frame; a click
            // pulses it.
            var cross = Session.Find("crosspointer_view/m_AimPointRoot/m_CrossImg").transform;
            Assert.True(Vector2.Distance(new Vector2(300f, 200f), UIMgr.Instance.UiCamera.WorldToScreenPoint(cross.position)) < 0.01f);
            Assert.Same(AppMgr.Instance.CameraTexture, Session.Find("crosspointer_view/m_MagnifyingGlassImg").GetComponent<RawImage>().texture);
            Click(_p0);
            Assert.True(cross.localScale.x > 1.05f);
            Click(_p0 + _right);
            Finish(_p0 + _right + _up);
            Assert.Contains("m_NumberTMP \"1.00m\\n\"", _runner.Screen());

            _runner.Input("click measure_view/m_MeasureAreaBtn");
            _runner.Run(0.5f);
            Click(_p0);
            Click(_p0 + _up);
            Click(_p0 + _up + _right);
            // Finished with the pointer at the square's fourth corner: the area is the triangle's.
            Finish(_p0 + _right);
            Assert.Contains("\"0.50m²\"", _runner.Screen());

            _runner.Input("click tool_bar_view/m_SettingsTgl", "click tool_bar_view/m_ImperialBtn", "click tool_bar_view/m_FeetBtn");
            string screen = _runner.Screen();
            Assert.Contains("m_NumberTMP \"3.28ft\\n\"", screen);
            Assert.Contains("\"5.38ft²\"", screen);
            Assert.DoesNotContain("m\\n\"", screen);
            _runner.Input("click tool_bar_view/m_ProMeasureDataTgl");
            Assert.Contains("m_NumberProTMP \"3.28ft\\nΔX: 3.28ft\\nΔY: 0.00ft\\nΔZ: 0.00ft\\n\"", _runner.Screen());

            // Something was drawn: leaving asks first.
            _runner.Input("click tool_bar_view/m_SettingsTgl", "click tool_bar_view/m_MeatureBtn");
            Assert.Contains("\"Leave measurement mode?\"", _runner.Screen());
            _runner.Input("click message_box_view/m_OKbtn");
            Assert.Null(UIMgr.Instance.GetView<MeasureView>());
        }

        [Fact]
        public void AreaRefusesAConcaveOrNonCoplanarFourthPointAndIsDeletedWhole()
        {
            OpenMeasure();
            _runner.Input("click measure_view/m_MeasureAreaBtn");
            _runner.Run(0.5f);
            Click(_p0);
            Click(_p0 + _up);
            Click(_p0 + _up + _right);
            // Inside the triangle: the outline would turn inwards.
            Click(_p0 + 0.7f * _up + 0.3f * _right);
            // On the floor, 1 m off the wall's plane, where the outline would stay convex.
            Click(new Vector3(_p0.x, 0f, _p0.z) + _right - AppMgr.Instance.MainCamera.transform.forward);
            Finish(_p0 + _right);
            string screen = _runner.Screen();
            Assert.Contains("\"0.50m²\"", screen);
            // Three sides and the area.
            Assert.Equal(5, screen.Split("m_NumberTMP").Length);

            // The area's label, at the corners' centre, offers the delete of the whole group.
            _runner.Input(Mouse((OnScreen(_p0) + OnScreen(_p0 + _up) + OnScreen(_p0 + _up + _right)) / 3f));
            _runner.Run(0.3f);
            _runner.Input($"click {Group}#2/m_DeleteItem/m_DeleteBtn");
            _runner.Run(0.3f);
            Assert.DoesNotContain("m_NumberTMP", _runner.Screen());
        }

        [Fact]
        public void AfterTheFirstLineIsDeletedAPointDraggedOffCentreLandsUnderTheCursorWithItsLine()
        {
            OpenMeasure();
            Click(_p0);
            Click(_p0 + _right);
            Click(_p0 + _right + _up);
            Finish(_p0 + 2f * _right);

            // Hovering the first line's label offers its delete button, below the label.
            Vector3 label = OnScreen(_p0 + 0.5f * _right);
            _runner.Input(Mouse(label));
            _runner.Run(0.3f);
            _runner.Input(Mouse(label + new Vector3(0f, -65f, 0f)));
            _runner.Run(0.3f);
            _runner.Input($"click {Group}#2/m_DeleteItem/m_DeleteBtn");
            _runner.Run(0.3f);
            Assert.Equal(2, _runner.Screen().Split("m_NumberTMP").Length);

            // Point 1 is grabbed 10 px right of its centre and dragged 0.5 m to the left.
            var grab = new Vector3(10f, 0f, 0f);
            _runner.Input(Mouse(OnScreen(_p0 + _right) + grab));
            _runner.Run(0.3f);
            _runner.Input($"drag {Group}#2/m_Root/m_PointItemTemplate/m_PointEventTrigger " + Mouse(OnScreen(_p0 + 0.5f * _right) + grab).Substring(6));
            _runner.Run(0.3f);
            Assert.Contains("m_NumberTMP \"1.12m\\n\"", _runner.Screen());
        }

        [Fact]
        public void SavedMeasurementsShowReadOnlyWithTheirDescriptionsAndHide()
        {
            // On the wall the camera faces (scene y = -5), a distance with a description on its
            // second line only, and an area with one for the whole group.
            OpenMeasure(attrs => attrs["measure"] = JArray.Parse(
                "[{type:'distance',group:0,description:'',pos:[[0,-5,1.6],[1,-5,1.6],[1,-5,2.6]],descriptions:[{index:1,content:'Door height'}]}," +
                "{type:'area',group:3,description:'Window',pos:[[-1,-5,1],[-2,-5,1],[-2,-5,2]]}]"));
            string screen = _runner.Screen();
            Assert.Contains("\"0.50m²\"", screen);
            Assert.Equal(3, screen.Split("m_ArchivingBtn").Length);

            _runner.Input($"click {Group}/m_ArchivingItem/m_ArchivingBtn");
            Assert.Contains("m_DescriptionTMP \"Door height\"", _runner.Screen());
            // The key's release is seen on the frame after its press.
            _runner.Input("key Escape", "wait 0");
            Assert.DoesNotContain("m_DescriptionTMP", _runner.Screen());
            _runner.Input($"click {Group}#2/m_ArchivingItem/m_ArchivingBtn");
            Assert.Contains("m_DescriptionTMP \"Window\"", _runner.Screen());
            _runner.Input("click measure_view/m_ArchivingRoot/m_ArchivingBackBtn");
            Assert.DoesNotContain("m_DescriptionTMP", _runner.Screen());

            _runner.Input("click measure_view/m_HideArchivingTgl");
            _runner.Run(0.2f);
            Assert.DoesNotContain("m_NumberTMP", _runner.Screen());
            _runner.Input("click measure_view/m_HideArchivingTgl");
            _runner.Run(0.2f);
            Assert.Equal(3, _runner.Screen().Split("m_ArchivingBtn").Length);
            // Saved points take no edits.
            var points = UIMgr.Instance.GetView<MeasureView>().GetComponentsInChildren<PointItem>();
            Assert.Equal(6, points.Length);
            Assert.All(points, p => Assert.False(p.Editable));
        }

        [Fact]
        public void AnAreaDeletedByItsGroupLeavesTheManagerAndAPointIsDrawnWhereItWasSet()
        {
            OpenMeasure();
            _runner.Input("click measure_view/m_MeasureAreaBtn");
            _runner.Run(0.5f);
            Click(_p0);
            Click(_p0 + _up);
            Click(_p0 + _up + _right);
            Finish(_p0 + _right);
            var point = UIMgr.Instance.GetView<MeasureView>().GetComponentInChildren<PointItem>();
            point.SetPos(point.Index, new Vector3(10f, 20f, 0f));
            Assert.True(point.Draw());
            Assert.Equal(new Vector3(10f, 20f, 0f), point.transform.localPosition);

            // With the area deleted nothing is drawn, so leaving asks nothing.
            Assert.True(Mgr.DeletePolygon(point.GroupIndex));
            _runner.Run(0.2f);
            _runner.Input("click tool_bar_view/m_MeatureBtn");
            Assert.Null(UIMgr.Instance.GetView<MeasureView>());
        }

        [Fact]
        public void QuittingClearsWhatWasDrawnAndSavedMeasurementsComeBackUnderTheirOwnGroups()
        {
            // A saved area behind the camera (scene y = 4) waits until the camera turns to it.
            OpenMeasure(attrs => attrs["measure"] = JArray.Parse(
                "[{type:'distance',group:0,description:'Wall',pos:[[0,-5,1.6],[1,-5,1.6]]}," +
                "{type:'area',group:3,description:'',pos:[[1,4,1],[2,4,1],[2,4,2]]}]"));
            Assert.DoesNotContain("m²", _runner.Screen());
            // A 600 px drag turns the camera half round.
            _runner.Input("mouse 600 540 down", "mouse 1200 540", "mouse 1200 540 up");
            _runner.Run(0.5f);
            Assert.Contains("\"0.50m²\"", _runner.Screen());

            // The group's own quit takes all its objects, and the shape is not drawn again.
            Mgr.GetComponentsInChildren<MeasurerItem>().Single(i => i.MeasureType == MeasureType.Area).QuitDraw();
            _runner.Run(0.5f);
            Assert.DoesNotContain("m_Root/", _runner.Screen());

            // The manager's quit, as the view's, then the saved measurements shown again and a new draw.
            Mgr.QuitDraw();
            _runner.Run(0.2f);
            Mgr.ArchivingEnable = true;
            Mgr.MeasureType = MeasureType.Distance;
            Mgr.ReadyDraw();
            _runner.Run(0.2f);
            Assert.Equal(new[] { 0, 3, 4 }, Mgr.GetComponentsInChildren<MeasurerItem>().Select(i => i.GroupIndex).OrderBy(g => g));
        }
    }
}
