/*
 * Exercises the export panel as a user would. A signed-in scene is hosted, and the panel and
 * popups are built by hand as the scene would hold them. Takes are recorded from simulated devices
 * and chosen in the outliner, options are set through the panel's dropdowns and buttons, and
 * exports run by stepping the Unity player loop. The resulting FBX and BVH files are parsed with
 * regular expressions to check file names, key counts, joint parents and joint offsets.
 * InitializeAsync must finish before any helper runs, since the helpers read the panel, host and
 * popups it sets up.
 */
using System;
using System.Collections.Generic;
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
using DeviceSimulators;
using Entities;
using Entities.Animation;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animator;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Exporters;
using Entities.Pipeline;
using EntityTypes;
using EntityTypes.LiveInputFrames;
using SFB;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Views.ExporterView.UI;
using Studio2.Tests.Actors;
using Studio2.Tests.SceneView;
using Studio2.Tests.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Studio2.Tests.Export
{
    /// <summary>
    /// Sharing the team-backend collection means xUnit does not run these tests alongside that
    /// collection's other tests.
    /// </summary>
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class ExportPanelTests : IAsyncLifetime
    {
        /// <summary>
        /// Names of private ExportPanel fields; each gets its own GenericDropdownField in
        /// InitializeAsync, and Pick looks them up by these names.
        /// </summary>
        private static readonly string[] s_dropdowns =
        {
            "exportFormatDropdownField", "skeletonPresetDropdownField", "skeletonTargetDropdownField",
            "skeletonNamingDropdownField", "skeletonReferencePoseDropdownField", "skeletonRestPoseDropdownField",
            "FbxFormatDropdownField", "fbxFileVersionDropdownField", "fpsDropdownField", "_rootNodeNamingDropdownField"
        };

        /// <summary>
        /// xUnit creates a new instance per test, so each test exports into its own Guid-named
        /// folder, deleted in DisposeAsync.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "studio2-export-panel-" + Guid.NewGuid());
        private readonly ActorSceneHost _host = new ActorSceneHost();
        private GameObject _popups, _panelObject;
        private ExportPanel _panel;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(_folder);
            await _host.Start();                              // signed in: a personal team on the free plan
            // Objects are created inactive so their components' private fields can be set before
            // Unity runs Awake and OnEnable on activation.
            _popups = UnityHost.NewInactive("Popups");
            var rating = _popups.AddComponent<UserRatingPanel>();  // opens after enough core actions (the prefs keep the count)
            // An empty question list is set before the popups object is activated.
            UnityHost.SetField(rating, "questions", new UserRatingQuestion[0]);
            UnityHost.SetField(rating, "confirmationContainer", UnityHost.NewInactive("Confirmation", _popups.transform));
            _popups.AddComponent<ErrorPopupPanel>();
            _popups.AddComponent<GenericPaywallFloatingPanel>();
            _popups.SetActive(true);

            // the export panel as the scene holds it: its dropdowns, the options menu and the list of chosen clips
            _panelObject = UnityHost.NewInactive("ExportPanel");
            // The entry template is handed to the clips manager as prefabSource.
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
            // Activated only after all fields are set, so the panel starts with its dropdowns,
            // clip list and context menu in place.
            _panelObject.SetActive(true);
            _host.OpenScene("E6");
        }

        public async Task DisposeAsync()
        {
            // The UI is destroyed before the host is disposed, and the export folder is deleted
            // last.
            Object.DestroyImmediate(_panelObject);
            Object.DestroyImmediate(_popups);
            await _host.DisposeAsync();
            Directory.Delete(_folder, true);
        }

        /// <summary>The user opens the dropdown and picks the option shown under that name.</summary>
        private void Pick(string dropdown, string option)
        {
            // Reads the private field by reflection, giving back the dropdown SetField stored
            // there.
            var field = (GenericDropdownField)typeof(ExportPanel)
                .GetField(dropdown, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(_panel);
            // Opening the dropdown first mirrors the user's click; First throws if no option
            // carries that name.
            field.OnPointerClick(null);
            field.SelectOption(field.Options.First(o => o.Name == option));
        }

        /// <summary>Records the takes of that many actors, each in their suit, and chooses them for export in the outliner.</summary>
        private async Task ChooseRecordedClips(int actors, params (string name, double seconds)[] takes)
        {
            // One suit per actor; passing every suit to Record makes each take cover all the
            // actors.
            var suits = Enumerable.Range(0, actors).Select(i => RecordedTakes.AddActorWithSuit(_host.Scene, out _)).ToArray();
            UnityPlayerLoop.RunFrame(0.02f);                  // the outliner mirrors the new actors
            foreach (var (name, seconds) in takes)
            {
                var clip = await RecordedTakes.Record(_host.Scene, name, seconds, suits);
                UnityPlayerLoop.RunFrame(0.02f);              // the outliner mirrors the new clip
                // The clip is marked through its outliner entry, found by guid, as the user would
                // tick it.
                ScenePresenter.instance.ClipHandler.GetUIClipWithGuid(clip.guid).SetIsSelectedForExport(true);
            }
        }

        private void ChooseFolder(string folder)
        {
            // The queued path is what the next folder dialog returns, so BrowseForFolder picks it
            // without a real dialog.
            StandaloneFileBrowser.UserChoices.Enqueue(new[] { folder });
            _panel.BrowseForFolder();
        }

        /// <summary>The user clicks the panel's button that calls back the given method, in a frame.</summary>
        private void Click(UnityAction onClick)
        {
            // A real Button under the panel, so the call goes through Unity's onClick, submitted
            // inside a frame.
            var button = UnityHost.NewInactive("Button", _panelObject.transform).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            button.gameObject.SetActive(true);
            UnityHost.InFrame(() => button.OnSubmit(null));
        }

        private void ExportAndWait()
        {
            Click(_panel.Export);
            // The export ends on one of two flags; frames are stepped 20 ms at a time, with a 10 s
            // wall-clock limit.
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
            // Two actors and two takes, 1.0 s and 0.5 s long.
            await ChooseRecordedClips(2, ("Walk", 1.0), ("Run", 0.5));
            // The list counts the two chosen takes, each covering both actors.
            Assert.Equal("2", _panel.ExportListCount);

            _panel.ResetOptionsToDefault();
            Pick("exportFormatDropdownField", "Fbx");
            Pick("FbxFormatDropdownField", "Ascii");
            Pick("fpsDropdownField", "24");
            ChooseFolder(_folder);
            // After the reset, separate files are on, which gives one file per take per actor.
            Assert.True(_panel.ExportAsSeparateFiles);
            ExportAndWait();

            Assert.True(_panel.ExportFinishedSuccess);
            // Files are named take_motion_N, one for each actor, N counting from 1.
            Assert.Equal(new[] { "Run_motion_1.fbx", "Run_motion_2.fbx", "Walk_motion_1.fbx", "Walk_motion_2.fbx" },
                Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n));
            // 1.0 s at 24 fps is 24 frames plus the first key, 25 keys; 0.5 s gives 12 + 1 = 13.
            Assert.Equal(25, ExportTests.FbxKeyCount(Path.Combine(_folder, "Walk_motion_2.fbx")));
            Assert.Equal(13, ExportTests.FbxKeyCount(Path.Combine(_folder, "Run_motion_1.fbx")));
        }

        /// <summary>Each joint of a BVH file with its parent (the file's ROOT left out): a joint is nested under the one a tab less indented above it.</summary>
        private static Dictionary<string, string> BvhParents(string path)
        {
            // atDepth holds the last joint seen at each tab depth, so a joint's parent is the
            // latest joint one tab shallower; ROOT sits at depth 0 and gets no entry.
            var parents = new Dictionary<string, string>();
            var atDepth = new Dictionary<int, string>();
            foreach (Match joint in Regex.Matches(File.ReadAllText(path), @"^(\t*)(?:ROOT|JOINT) (\S+)", RegexOptions.Multiline))
            {
                var depth = joint.Groups[1].Length;
                atDepth[depth] = joint.Groups[2].Value;
                if (depth > 0)
                    parents[joint.Groups[2].Value] = atDepth[depth - 1];
            }
            return parents;
        }

        /// <summary>Each model of an ASCII FBX file with the model it is connected under (the one under the scene's root left out).</summary>
        private static Dictionary<string, string> FbxParents(string path)
        {
            var text = File.ReadAllText(path);
            // Maps each model id to its name, then turns every object-to-object connection between
            // two models into child name to parent name.
            var models = Regex.Matches(text, "Model: (\\d+), \"Model::([^\"]+)\"").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            // Connections whose parent is not a model, such as the scene root, are dropped by the
            // filter.
            return Regex.Matches(text, "C: \"OO\",(\\d+),(\\d+)").Where(c => models.ContainsKey(c.Groups[1].Value) && models.ContainsKey(c.Groups[2].Value))
                .ToDictionary(c => models[c.Groups[1].Value], c => models[c.Groups[2].Value]);
        }

        /// <summary>Equal but for float rounding (curves interpolate between their keys).</summary>
        private static void AssertNear(System.Numerics.Vector3 expected, System.Numerics.Vector3 actual) =>
            Assert.True(System.Numerics.Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");

        /// <summary>Each joint of a BVH file with its OFFSET.</summary>
        private static Dictionary<string, System.Numerics.Vector3> BvhOffsets(string path) =>
            Regex.Matches(File.ReadAllText(path), @"JOINT (\S+)\s*\{\s*OFFSET (\S+) (\S+) (\S+)")
                .ToDictionary(m => m.Groups[1].Value, m => new System.Numerics.Vector3(Float(m.Groups[2].Value), Float(m.Groups[3].Value), Float(m.Groups[4].Value)));

        /// <summary>
        /// Invariant culture parses a dot as the decimal separator whatever the machine's locale.
        /// </summary>
        private static float Float(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The first key of the "Lcl Translation" curves of the named models of an ASCII FBX file.</summary>
        private static Dictionary<string, System.Numerics.Vector3> FbxFirstTranslations(string path, IEnumerable<string> names)
        {
            var text = File.ReadAllText(path);
            // Maps each animation curve id to the first number of its KeyValueFloat array;
            // Singleline lets the lazy .*? cross lines and stop at that curve's own values.
            var curves = Regex.Matches(text, @"AnimationCurve: (\d+),.*?KeyValueFloat: \*\d+ \{\s*a: ([^,}\s]+)", RegexOptions.Singleline).ToDictionary(m => m.Groups[1].Value, m => Float(m.Groups[2].Value));
            // Finds the curve connected to the curve node for the d|X, d|Y or d|Z property, and
            // returns its first value.
            float Key(string node, string axis) => curves[Regex.Match(text, $"C: \"OP\",(\\d+),{node}, \"d\\|{axis}\"").Groups[1].Value];
            return names.ToDictionary(n => n, n =>
            {
                // The chain runs from the model id by name, to its Lcl Translation curve node, to
                // the X, Y and Z curves.
                var model = Regex.Match(text, $"Model: (\\d+), \"Model::{n}\"").Groups[1].Value;
                var node = Regex.Match(text, $"C: \"OP\",(\\d+),{model}, \"Lcl Translation\"").Groups[1].Value;
                return new System.Numerics.Vector3(Key(node, "X"), Key(node, "Y"), Key(node, "Z"));
            });
        }

        [Fact]
        public async Task E6_a_take_of_two_actors_in_streaming_suits_and_gloves_moves_their_skeletons_live_and_in_playback_and_each_file_keeps_their_skeletons()
        {
            var world = _host.Scene.world;
            // Two actors with actor profiles, added to the hosted scene's world.
            var actors = new[] { EntityFactory.CreateEntityWithActorProfile(), EntityFactory.CreateEntityWithActorProfile() };
            Array.ForEach(actors, world.AddEntity);
            // The local position of every bone of both actors before any streaming, compared later
            // in the live, playback and file checks.
            var offsets = actors.SelectMany(a => a.GetSelfAndDescendants()).ToDictionary(e => e, e => e.transform.localPosition);
            var frames = new Dictionary<string, LiveInputFrame>();
            IClipPlayer take;
            // Single throws if a bone name is missing or appears twice under the actor.
            Entity Bone(Entity actor, string name) => actor.GetSelfAndDescendants().Single(e => e.name == name);
            List<string> suitBones, fingerNames;
            // Two suits and two gloves stream to the program's receiver and remote-API ports until
            // the using block ends, so the export runs with the devices stopped.
            using (SimulatedDeviceRack.FromSpecification("smartsuit:SA; glove-left:GL; glove-right:GR; smartsuit:SB", _host.Devices.receiver, _host.Devices.remoteApi))
            {
                // Waits until all four devices have live actions receiving data.
                await SceneOutlinerHost.RunFramesUntil(() => world.animation.sceneLiveActions.Count(a => a.IsDataReceiverLive()) == 4);
                // The first suit and both gloves pair with the first actor, the second suit with
                // the second; each handler keeps that device's latest frame.
                foreach (var (actor, device) in new[] { (0, "SA"), (0, "GL"), (0, "GR"), (1, "SB") })
                {
                    var live = world.GetLiveActionByDeviceID(device);
                    live.onFrameReceived += (_, frame) => frames[device] = frame;
                    await ScenePresenter.instance.PairLiveInputWithActor(actors[actor].GetComponent<NewtonComponent>(), live.GetLiveInputComponent<BaseLiveInputComponent>());
                }
                await _host.Scene.worldAnimatorController.Record(TimeLong.zero, "Walk", new RecordingContext());
                // Recording runs until at least 0.3 s of take time has passed.
                await SceneOutlinerHost.RunFramesUntil(() => _host.Scene.worldAnimatorController.currentTime.GetSeconds() >= 0.3);
                take = await _host.Scene.worldAnimatorController.StopRecording(TimeLong.zero, null, false, false);
                UnityPlayerLoop.RunFrame(0.02f);              // the last frames arrive; the outliner mirrors the new clip

                // live: each suit sensor turned its segment's bone (every bone but the root and the ten fingers), each glove its own hand; each bone keeps its offset
                suitBones = frames["SB"].bones.Keys.ToList();
                Assert.Equal(actors[1].GetSelfAndDescendants().Count() - 11, suitBones.Count);
                Assert.All(frames["SB"].bones, b => Assert.Equal(b.Value.rotation, Bone(actors[1], b.Key).transform.localRotation));
                // The two gloves send disjoint bone sets.
                Assert.Empty(frames["GL"].bones.Keys.Intersect(frames["GR"].bones.Keys));
                // Glove bones outside the suit's set are the fingers, and there must be ten of
                // them.
                var fingers = frames["GL"].bones.Concat(frames["GR"].bones).Where(b => !suitBones.Contains(b.Key)).ToList();
                Assert.Equal(10, fingers.Count);
                Assert.All(fingers, b => Assert.Equal(b.Value.rotation, Bone(actors[0], b.Key).transform.localRotation));
                Assert.All(offsets, o => Assert.Equal(o.Value, o.Key.transform.localPosition));
                fingerNames = fingers.Select(b => b.Key).ToList();

                // the take open and paused at two times shows the recorded curves while the devices keep streaming: rotations as recorded, positions the offsets
                ScenePresenter.instance.SetActiveClip(ScenePresenter.instance.ClipHandler.GetUIClipWithGuid(take.guid));
                // The take is checked at half and at a quarter of its duration.
                foreach (var time in new[] { take.GetDuration() * 0.5, take.GetDuration() * 0.25 })
                {
                    _host.Scene.worldAnimatorController.GoTo(time, false);
                    var streamed = frames["SB"];
                    // Waits for a newer second-suit frame, so the pose is checked while streaming
                    // goes on.
                    await SceneOutlinerHost.RunFramesUntil(() => frames["SB"] != streamed);
                    foreach (var (actor, bones) in new[] { (actors[1], suitBones), (actors[0], fingerNames) })
                    {
                        // The clip of the take whose main target is this actor; Curve requires
                        // exactly one of its layers to hold the named curve.
                        var layers = take.GetClips().Single(c => c.mainTarget.component.entity == actor).GetLayers();
                        T Curve<T>(string name, string property) => layers.Select(l => l.action.baseFCurves.GetBaseCurve(AnimationClip.GetCurvePath(name, property))).OfType<T>().Single();
                        Assert.All(bones, name => Assert.Equal(Curve<QuaternionCurve>(name, AnimationClip.RotationProperty).Evaluate(time), Bone(actor, name).transform.localRotation));
                        Assert.All(bones, name => AssertNear(offsets[Bone(actor, name)], Curve<Vector3Curve>(name, AnimationClip.PositionProperty).Evaluate(time)));
                    }
                }

                // the clip closed, live frames move the actor again
                ScenePresenter.instance.DeselectActiveClip();
                // With the clip closed, waits until the second actor's bones again match the
                // latest streamed rotations.
                await SceneOutlinerHost.RunFramesUntil(() => frames["SB"].bones.All(b => b.Value.rotation == Bone(actors[1], b.Key).transform.localRotation));
            }
            // Looked up after the devices are stopped, for choosing the take for export.
            var uiClip = ScenePresenter.instance.ClipHandler.GetUIClipWithGuid(take.guid);
            var clips = take.GetClips();

            // the files, one for the take and one per actor: every bone under its skeleton parent, each actor's root alone under the file's root
            Dictionary<string, string> Skeleton(Entity actor, string root, string prefix) => actor.GetSelfAndDescendants()
                .Where(b => b != actor && (actor == actors[0] || !fingerNames.Contains(b.name)))
                .ToDictionary(b => prefix + b.name, b => b.parent == actor ? root : prefix + b.parent.name);
            // Skeleton maps each bone but the actor itself to its parent, with bones directly
            // under the actor mapped to the given root; the second actor leaves out finger names
            // because only the first actor wore gloves. The combined file prefixes each clip's
            // bones with Actor_N: and places each Actor_N under Actor.
            var combined = clips.SelectMany((c, i) => Skeleton(c.mainTarget.component.entity, $"Actor_{i + 1}", $"Actor_{i + 1}:")
                .Append(KeyValuePair.Create($"Actor_{i + 1}", "Actor"))).ToDictionary(x => x.Key, x => x.Value);
            // Chooses the take for export; the reset, folder and ASCII FBX format then apply to
            // every export in the loops.
            uiClip.SetIsSelectedForExport(true);
            Click(_panel.ResetOptionsToDefault);
            ChooseFolder(_folder);
            Pick("FbxFormatDropdownField", "Ascii");
            // The toggle flips the option on each pass; since the reset turns it on, the first
            // pass exports the combined files and the second the per-actor files.
            foreach (var separate in new[] { false, true })
            {
                Click(_panel.ToggleExportAsSeparateFiles);
                Assert.Equal(separate, _panel.ExportAsSeparateFiles);
                foreach (var format in new[] { "Fbx", "Bvh" })
                {
                    Pick("exportFormatDropdownField", format);
                    ExportAndWait();
                    // Returns to the export window so the next export starts from the options
                    // view.
                    Click(_panel.ReturnToExportWindow);
                }
            }
            Assert.Equal(combined, FbxParents(Path.Combine(_folder, "Walk.fbx")));
            Assert.Equal(combined, BvhParents(Path.Combine(_folder, "Walk.bvh")));
            for (var i = 0; i < clips.Count; i++)
            {
                // In a per-actor file the bones carry no prefix and those under the actor hang
                // from Actor.
                var skeleton = Skeleton(clips[i].mainTarget.component.entity, "Actor", "");
                Assert.Equal(skeleton, FbxParents(Path.Combine(_folder, $"Walk_motion_{i + 1}.fbx")));
                Assert.Equal(skeleton, BvhParents(Path.Combine(_folder, $"Walk_motion_{i + 1}.bvh")));
                // every joint at its skeleton offset: the BVH OFFSETs in metres, the FBX translations in centimetres
                var actorOffsets = clips[i].mainTarget.component.entity.GetSelfAndDescendants().Where(b => skeleton.ContainsKey(b.name)).ToDictionary(b => b.name, b => offsets[b]);
                var bvh = BvhOffsets(Path.Combine(_folder, $"Walk_motion_{i + 1}.bvh"));
                var fbx = FbxFirstTranslations(Path.Combine(_folder, $"Walk_motion_{i + 1}.fbx"), actorOffsets.Keys);
                // The BVH file holds exactly the skeleton's joints, no more and no fewer.
                Assert.Equal(actorOffsets.Keys.OrderBy(n => n), bvh.Keys.OrderBy(n => n));
                Assert.All(actorOffsets, o => { AssertNear(o.Value, bvh[o.Key]); AssertNear(o.Value * 100f, fbx[o.Key]); });
            }
        }

        [Fact]
        public async Task On_the_free_plan_a_locked_format_opens_the_paywall_and_a_folder_no_file_can_be_made_in_shows_the_export_error()
        {
            // One actor and a 0.3 s take.
            await ChooseRecordedClips(1, ("Walk", 0.3));
            _panel.ResetOptionsToDefault();

            // Picking the locked format on the free plan opens the paywall and leaves the format
            // at Fbx.
            Pick("exportFormatDropdownField", "Csv");
            Assert.True(_popups.GetComponent<GenericPaywallFloatingPanel>().IsVisible);
            Assert.Equal(ExportFormats.Fbx.ToString(), _panel.ExportFormat);

            ChooseFolder("/sys");                             // sysfs: a folder even root cannot create files in
            ExportAndWait();

            // The export ends on the error flag, not the success one.
            Assert.True(_panel.ExportFinishedError);
            UnityPlayerLoop.RunFrame(0.02f);                  // the popup shows the queued error
            var popup = _popups.GetComponent<ErrorPopupPanel>();
            Assert.True(popup.IsVisible);
            // The popup shows the error code as its number in text.
            Assert.Equal(((int)ErrorCode.EXPORT_CLIPS_FAILED_IO_EXCEPTION).ToString(), popup.ErrorCode);
            Assert.Equal("Failed to save file", popup.ErrorTitle);
        }
    }
}
