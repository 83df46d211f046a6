using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS;
using Assets.Studio2.Scripts.Views.UserRatingView;
using Entities.Exporters;
using SFB;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Views.ExporterView.UI;
using Studio2.Tests.Actors;
using Studio2.Tests.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Export
{
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class ExportPanelTests : IAsyncLifetime
    {
        private static readonly string[] s_dropdowns =
        {
            "exportFormatDropdownField", "skeletonPresetDropdownField", "skeletonTargetDropdownField",
            "skeletonNamingDropdownField", "skeletonReferencePoseDropdownField", "skeletonRestPoseDropdownField",
            "FbxFormatDropdownField", "fbxFileVersionDropdownField", "fpsDropdownField", "_rootNodeNamingDropdownField"
        };

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "studio2-export-panel-" + Guid.NewGuid());
        private readonly ActorSceneHost _host = new ActorSceneHost();
        private GameObject _popups, _panelObject;
        private ExportPanel _panel;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(_folder);
            await _host.Start();                              // signed in: a personal team on the free plan
            _popups = UnityHost.NewInactive("Popups");
            var rating = _popups.AddComponent<UserRatingPanel>();  // opens after enough core actions (the prefs keep the count)
            UnityHost.SetField(rating, "questions", new UserRatingQuestion[0]);
            UnityHost.SetField(rating, "confirmationContainer", UnityHost.NewInactive("Confirmation", _popups.transform));
            _popups.AddComponent<ErrorPopupPanel>();
            _popups.AddComponent<GenericPaywallFloatingPanel>();
            _popups.SetActive(true);

            // the export panel as the scene holds it: its dropdowns, the options menu and the list of chosen clips
            _panelObject = UnityHost.NewInactive("ExportPanel");
            var entryTemplate = UnityHost.NewInactive("ExportClipEntry");
            entryTemplate.AddComponent<ExportClipEntry>();
            var clipsObject = UnityHost.NewInactive("Clips", _panelObject.transform);
            UnityHost.SetField(clipsObject.AddComponent<ExportClipsManager>(), "prefabSource", entryTemplate);
            clipsObject.SetActive(true);
            _panel = _panelObject.AddComponent<ExportPanel>();
            foreach (var name in s_dropdowns)
                UnityHost.SetField(_panel, name, _panelObject.AddComponent<GenericDropdownField>());
            UnityHost.SetField(_panel, "exportClipsManager", clipsObject.GetComponent<ExportClipsManager>());
            UnityHost.SetField(_panel, "_exportOptionsContextMenu", _panelObject.AddComponent<LeftClickContextMenu>());
            _panelObject.SetActive(true);
            _host.OpenScene("E6");
        }

        public async Task DisposeAsync()
        {
            Object.DestroyImmediate(_panelObject);
            Object.DestroyImmediate(_popups);
            await _host.DisposeAsync();
            Directory.Delete(_folder, true);
        }

        /// <summary>The user opens the dropdown and picks the option shown under that name.</summary>
        private void Pick(string dropdown, string option)
        {
            var field = (GenericDropdownField)typeof(ExportPanel)
                .GetField(dropdown, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(_panel);
            field.OnPointerClick(null);
            field.SelectOption(field.Options.First(o => o.Name == option));
        }

        /// <summary>Records the takes of that many actors, each in their suit, and chooses them for export in the outliner.</summary>
        private async Task ChooseRecordedClips(int actors, params (string name, double seconds)[] takes)
        {
            var suits = Enumerable.Range(0, actors).Select(i => RecordedTakes.AddActorWithSuit(_host.Scene, out _)).ToArray();
            UnityPlayerLoop.RunFrame(0.02f);                  // the outliner mirrors the new actors
            foreach (var (name, seconds) in takes)
            {
                var clip = await RecordedTakes.Record(_host.Scene, name, seconds, suits);
                UnityPlayerLoop.RunFrame(0.02f);              // the outliner mirrors the new clip
                ScenePresenter.instance.ClipHandler.GetUIClipWithGuid(clip.guid).SetIsSelectedForExport(true);
            }
        }

        private void ChooseFolder(string folder)
        {
            StandaloneFileBrowser.UserChoices.Enqueue(new[] { folder });
            _panel.BrowseForFolder();
        }

        /// <summary>The user clicks the panel's button that calls back the given method, in a frame.</summary>
        private void Click(UnityAction onClick)
        {
            var button = UnityHost.NewInactive("Button", _panelObject.transform).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            button.gameObject.SetActive(true);
            UnityHost.InFrame(() => button.OnSubmit(null));
        }

        private void ExportAndWait()
        {
            Click(_panel.Export);
            var clock = Stopwatch.StartNew();
            while (!_panel.ExportFinishedSuccess && !_panel.ExportFinishedError)
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "the export did not end");
                UnityPlayerLoop.RunFrame(0.02f);
            }
        }

        [Fact]
        public async Task E6_two_takes_of_two_actors_chosen_in_the_outliner_exported_as_ascii_fbx_at_24_fps_give_a_file_per_actor_with_the_clip_length_in_frames()
        {
            await ChooseRecordedClips(2, ("Walk", 1.0), ("Run", 0.5));
            Assert.Equal("2", _panel.ExportListCount);

            _panel.ResetOptionsToDefault();
            Pick("exportFormatDropdownField", "Fbx");
            Pick("FbxFormatDropdownField", "Ascii");
            Pick("fpsDropdownField", "24");
            ChooseFolder(_folder);
            Assert.True(_panel.ExportAsSeparateFiles);
            ExportAndWait();

            Assert.True(_panel.ExportFinishedSuccess);
            Assert.Equal(new[] { "Run_motion_1.fbx", "Run_motion_2.fbx", "Walk_motion_1.fbx", "Walk_motion_2.fbx" },
                Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(25, ExportTests.FbxKeyCount(Path.Combine(_folder, "Walk_motion_2.fbx")));
            Assert.Equal(13, ExportTests.FbxKeyCount(Path.Combine(_folder, "Run_motion_1.fbx")));
        }

        [Fact]
        public async Task E6_a_take_of_two_actors_exported_as_one_file_keeps_each_actors_root_and_bones_in_the_fbx_and_the_bvh_file()
        {
            await ChooseRecordedClips(2, ("Walk", 0.3));
            Click(_panel.ResetOptionsToDefault);
            ChooseFolder(_folder);
            Click(_panel.ToggleExportAsSeparateFiles);
            Assert.False(_panel.ExportAsSeparateFiles);

            Pick("FbxFormatDropdownField", "Ascii");
            ExportAndWait();
            Click(_panel.ReturnToExportWindow);
            Pick("exportFormatDropdownField", "Bvh");
            ExportAndWait();

            var skeletons = new[] { "Actor_1", "Actor_1:Hips", "Actor_2", "Actor_2:Hips" };
            Assert.Equal(new[] { "Walk.bvh", "Walk.fbx" }, Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(skeletons.Prepend("Actor"), Regex.Matches(File.ReadAllText(Path.Combine(_folder, "Walk.fbx")),
                "Model::([^\"]+)").Select(m => m.Groups[1].Value));
            Assert.Equal(skeletons, Regex.Matches(File.ReadAllText(Path.Combine(_folder, "Walk.bvh")), @"JOINT (\S+)")
                .Select(m => m.Groups[1].Value));
        }

        [Fact]
        public async Task On_the_free_plan_a_locked_format_opens_the_paywall_and_a_folder_no_file_can_be_made_in_shows_the_export_error()
        {
            await ChooseRecordedClips(1, ("Walk", 0.3));
            _panel.ResetOptionsToDefault();

            Pick("exportFormatDropdownField", "Csv");
            Assert.True(_popups.GetComponent<GenericPaywallFloatingPanel>().IsVisible);
            Assert.Equal(ExportFormats.Fbx.ToString(), _panel.ExportFormat);

            ChooseFolder("/sys");                             // sysfs: a folder even root cannot create files in
            ExportAndWait();

            Assert.True(_panel.ExportFinishedError);
            UnityPlayerLoop.RunFrame(0.02f);                  // the popup shows the queued error
            var popup = _popups.GetComponent<ErrorPopupPanel>();
            Assert.True(popup.IsVisible);
            Assert.Equal(((int)ErrorCode.EXPORT_CLIPS_FAILED_IO_EXCEPTION).ToString(), popup.ErrorCode);
            Assert.Equal("Failed to save file", popup.ErrorTitle);
        }
    }
}
