/*
 * Checks that ExceptionManager copies the user, team, project and open scene into the crash report
 * handler's user metadata as each one changes. The changes come through its update methods, the
 * selected-project event variable and the scene manager. The team is set twice, and only the later
 * value, team-b9, may remain. The environment is expected as Production, outside the editor.
 */
using System;
using System.IO;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.Managers;
using StudioRuntimes.Managers;
using UnityEngine.CrashReportHandler;
using Xunit;

namespace Studio2.Tests.Start
{
    /// <summary>A9: the crash reports' metadata follows the user, team, project and scene as they change.</summary>
    [Collection("Start")]
    public class CrashMetadataTests
    {
        [Fact]
        public void MetadataFollowsTheUserTeamProjectAndOpenScene()
        {
            var sceneManager = new StudioSceneManager(Path.Combine(Path.GetTempPath(), "studio2-crash-" + Guid.NewGuid()));
            var selectedProject = new EventVariable<RmpProject>();
            // The manager is built on the same scene manager and project variable that the test
            // changes afterwards, and is disposed when the test ends.
            using var exceptionManager = new ExceptionManager(sceneManager, selectedProject);

            exceptionManager.UpdateLoggedInUserID(new UserId("user-a9"));
            exceptionManager.UpdateSelectedTeamID(new TeamId("team-a9"));
            selectedProject.Value = new RmpProject { project_id = new ProjectId("project-a9") };
            // The scene opens only after the manager is built, so its id has to be picked up from
            // that change.
            sceneManager.OpenScene(new SceneId("scene-a9"), new ProjectId("project-a9"), "A9");
            exceptionManager.UpdateSelectedTeamID(new TeamId("team-b9"));

            Assert.Equal("Production", CrashReportHandler.GetUserMetadata("environment"));
            Assert.Equal("false", CrashReportHandler.GetUserMetadata("unity_editor"));
            Assert.Equal("user-a9", CrashReportHandler.GetUserMetadata("studioUserId"));
            Assert.Equal("team-b9", CrashReportHandler.GetUserMetadata("teamId"));
            Assert.Equal("project-a9", CrashReportHandler.GetUserMetadata("projectId"));
            Assert.Equal("scene-a9", CrashReportHandler.GetUserMetadata("sceneId"));
        }
    }
}
