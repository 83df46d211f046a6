/*
 * Tests exporting recorded clips from an opened scene into a temporary folder. The constructor
 * creates the folder, opens a scene stored under it and pairs a suit to an actor. Each test then
 * records takes from that suit, builds per-clip options with OptionsFor and runs them through
 * Export. It checks the files that land in the folder, or the exception the export reported.
 * Dispose deletes the folder and everything in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Exporters;
using EntityTypes;
using GarmeDor.models.ValueObjects;
using Studio2.Tests.Entities;
using Studio2.Tests.Telemetry;
using StudioRuntimes;
using StudioRuntimes.Exceptions;
using StudioRuntimes.Managers;
using Xunit;

namespace Studio2.Tests.Export
{
    [Collection(Studio2.Tests.Team.TeamBackendCollection.NAME)]
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// The GUID gives every test instance its own folder, and xUnit builds a new instance per
        /// test, so one test's exports never show up in another test's file listing.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "studio2-export-" + Guid.NewGuid());
        private readonly IStudioScene _scene;
        private readonly BodyCaptureLiveAction _suit;

        public ExportTests()
        {
            Directory.CreateDirectory(_folder);
            var manager = new StudioSceneManager(Path.Combine(_folder, "scenes"));
            _scene = manager.OpenScene(new SceneId("scene-" + Guid.NewGuid()), new ProjectId("project-e6"), "E6 world");
            // The actor is discarded; only the suit's live action is kept, because it is the input
            // that Record feeds frames into.
            _suit = RecordedTakes.AddActorWithSuit(_scene, out _);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private Task<IClipPlayer> Record(string name, double seconds) => RecordedTakes.Record(_scene, name, seconds, _suit);

        private ExportOptions OptionsFor(IClipPlayer clip, Action<ExportOptions> choose = null)
        {
            // These defaults are set before choose runs, so a test can override any of them,
            // including ExportDirectory and Format.
            var choices = new ExportOptions { ExportDirectory = _folder, Framerate = 30, ExportAsSeparateFiles = true };
            choose?.Invoke(choices);
            // The initializer runs after the constructor, so FileName, the clip guid and the time
            // range always come from the clip, whatever choose set.
            return new ExportOptions(choices)
            {
                FileName = clip.name,
                ClipGuidsToExport = new[] { clip.guid },
                Range = ExportOptionsHelper.GetTimeRangeLong(clip)
            };
        }

        /// <summary>Runs one export on the export scheduler; the failure it reported, if any.</summary>
        private async Task<Exception> Export(IExportOptions options)
        {
            // Stays null unless the error callback fires, so a null result means the export
            // reported no failure.
            Exception failure = null;
            // The failure is read only after this await, so the test sees it only if the callback
            // ran before the scheduled task completed.
            await StudioRuntimeUnity.ScheduleExportTask(_scene, options, new Progress<float>(), new CancellationTokenSource(),
                null, null, null, ex => failure = ex);
            return failure;
        }

        /// <summary>
        /// Parses the count after the first "KeyTime: *" in the file; if there is no match, the
        /// group value is empty and int.Parse throws a FormatException.
        /// </summary>
        internal static int FbxKeyCount(string path) =>
            int.Parse(Regex.Match(File.ReadAllText(path), @"KeyTime: \*(\d+)").Groups[1].Value);

        [Fact]
        public async Task E6_two_recorded_clips_exported_as_fbx_at_30_fps_give_a_file_each_with_the_clip_length_in_frames()
        {
            var walk = await Record("Walk", 1.0);
            var run = await Record("Run", 0.5);

            foreach (var clip in new[] { walk, run })
                Assert.Null(await Export(OptionsFor(clip)));

            // GetFiles lists files only, so the "scenes" subfolder is not counted, and sorting by
            // name makes the comparison independent of listing order.
            Assert.Equal(new[] { "Run.fbx", "Walk.fbx" },
                Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n));
            // At 30 fps the expected key counts are the length times 30 plus one: 1.0 s gives 31
            // and 0.5 s gives 16. These are not the 11 and 6 frames the suit pushed at 0.1 s
            // steps.
            Assert.Equal(31, FbxKeyCount(Path.Combine(_folder, "Walk.fbx")));
            Assert.Equal(16, FbxKeyCount(Path.Combine(_folder, "Run.fbx")));
            // The Hips child that AddActorWithSuit puts under the actor should appear as a model
            // node in the exported file.
            Assert.Contains("Model::Hips", File.ReadAllText(Path.Combine(_folder, "Walk.fbx")));
        }

        [Fact]
        public async Task On_the_free_plan_a_locked_format_is_refused_and_reset_to_the_default()
        {
            using var backend = new TelemetryBackend();
            await StudioRuntimeUnity.SignInAndLoadTeamData(); // a first sign-in: a personal team on the free plan
            var walk = await Record("Walk", 0.3);
            var options = OptionsFor(walk, o => o.Format = ExportFormats.Csv);

            // A refused export must fail with the entitlement exception and must not leave a
            // partial file behind.
            Assert.IsType<EntitlementAccessViolationException>(await Export(options));
            Assert.Empty(Directory.GetFiles(_folder));

            // The reset changes the same options object in place, so the retry below reuses it
            // with only the format changed back to FBX.
            StudioRuntimeUnity.ResetExportOptionsToActiveTeamEntitlementsDefaults(options);
            Assert.Equal(ExportFormats.Fbx, options.Format);
            Assert.Null(await Export(options));
            Assert.True(File.Exists(Path.Combine(_folder, "Walk.fbx")));
        }

        [Fact]
        public async Task An_unwritable_folder_fails_the_export_with_an_io_error()
        {
            var walk = await Record("Walk", 0.3);
            var notAFolder = Path.Combine(_folder, "file.txt");
            // A plain file sits where the export directory should be, so the exporter cannot
            // create its output there.
            File.WriteAllText(notAFolder, "not a folder");

            var failure = await Export(OptionsFor(walk, o => o.ExportDirectory = notAFolder));

            // GetBaseException unwraps to the innermost exception, so the IO error is found even
            // if the scheduler wrapped it.
            Assert.IsAssignableFrom<IOException>(failure.GetBaseException());
        }

        [Fact]
        public async Task Without_override_an_existing_file_is_kept_and_the_export_takes_a_numbered_name()
        {
            var walk = await Record("Walk", 0.3);
            var existing = Path.Combine(_folder, "Walk.bvh");
            File.WriteAllText(existing, "earlier export");

            Assert.Null(await Export(OptionsFor(walk, o => o.Format = ExportFormats.Bvh)));
            Assert.Equal("earlier export", File.ReadAllText(existing));
            // 0.3 s at 30 fps gives 0.3 × 30 + 1 = 10 frames, written under the next free numbered
            // name beside the kept file.
            Assert.Contains("Frames: 10", File.ReadAllText(Path.Combine(_folder, "Walk (1).bvh")));

            // With override on, the existing file is replaced by a real BVH, which starts with
            // HIERARCHY, and no further numbered name is taken.
            Assert.Null(await Export(OptionsFor(walk, o => { o.Format = ExportFormats.Bvh; o.OverrideExistingFiles = true; })));
            Assert.StartsWith("HIERARCHY", File.ReadAllText(existing));
            Assert.False(File.Exists(Path.Combine(_folder, "Walk (2).bvh")));
        }
    }
}
