/*
 * Times application start-up and posts it once as a success, failure or cancellation event.
 * Initiate starts a stopwatch inside a container and subscribes to application exit, which routes
 * into Cancelled. SetAutoLoggedIn flags the container so that every outcome reports whether login
 * happened automatically. One Succeeded overload adds team, member, project and scene counts; the
 * other outcomes report only the time and the auto-login flag. A null container marks the event as
 * posted, after which the outcome methods return a completed task.
 */
using StudioRuntimes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class OpenApplicationMetric : BaseOperationLiveProductionMetric
    {
        private const string EVENT_NAME = "applicationopen_operation";
        private const int EVENT_VERSION = 2;

        /// <summary>
        /// Null before Initiate and after posting; every public method checks it first.
        /// </summary>
        private OpenApplicationEventContainer _openApplicationEventContainer;

        public OpenApplicationMetric(Dictionary<string, object> baseProperties) : base(baseProperties)
        {
        }
        
        public void Initiate()
        {
            _openApplicationEventContainer =
                new OpenApplicationEventContainer(StudioRuntimeUnity_onApplicationExit);
        }

        /// <summary>
        /// Ignored before Initiate or after posting, so a late auto-login report cannot change a
        /// finished event.
        /// </summary>
        public void SetAutoLoggedIn()
        {
            if (_openApplicationEventContainer == null)
                return;
            
            _openApplicationEventContainer.IsAutoLoggedIn = true;
        }

        /// <summary>
        /// The four counts pass straight into no_teams, no_team_members, no_projects and
        /// no_open_scenes without validation.
        /// </summary>
        public Task Succeeded(int teamsCount, int teamMembersCount, int projectsCount, int scenesCount)
        {
            if (_openApplicationEventContainer == null) return Task.CompletedTask; // already posted
            var eventProps = _openApplicationEventContainer.FinalizeEvent(teamsCount, teamMembersCount, projectsCount, scenesCount);
            _openApplicationEventContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, eventProps);
        }

        /// <summary>
        /// Success without counts yields the same two properties as failure and cancellation.
        /// </summary>
        public Task Succeeded()
        {
            if (_openApplicationEventContainer == null) return Task.CompletedTask; // already posted
            var eventProps = _openApplicationEventContainer.FinalizeEvent();
            _openApplicationEventContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, eventProps);
        }

        public Task Failed(Exception exception)
        {
            if (_openApplicationEventContainer == null) return Task.CompletedTask; // already posted
            var eventProps = _openApplicationEventContainer.FinalizeEvent();
            _openApplicationEventContainer = null;
            return PostFailure(EVENT_NAME, EVENT_VERSION, exception, eventProps);
        }

        public Task Cancelled(OperationCancelledReason reason)
        {
            if (_openApplicationEventContainer == null) return Task.CompletedTask; // already posted
            var eventProps = _openApplicationEventContainer.FinalizeEvent();
            _openApplicationEventContainer = null;
            return PostCancelled(EVENT_NAME, EVENT_VERSION, reason, eventProps);
        }
        
        /// <summary>
        /// Returns the posting task, matching the Func&lt;object, EventArgs, Task&gt; shape of the
        /// exit event.
        /// </summary>
        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2)
        {
            return Cancelled(OperationCancelledReason.UserClosedApplication);
        }

        private class OpenApplicationEventContainer
        {
            /// <summary>
            /// Public so that SetAutoLoggedIn can set it; both FinalizeEvent overloads read it.
            /// </summary>
            public bool IsAutoLoggedIn = false;
            
            private readonly Func<object, EventArgs, Task> _onApplicationExitCallback;
            private readonly Stopwatch _stopWatch = new Stopwatch();
            
            public OpenApplicationEventContainer(Func<object, EventArgs, Task> onApplicationExitCallbackCallback)
            {
                _onApplicationExitCallback = onApplicationExitCallbackCallback;
                _stopWatch.Start();
                
                // Stays subscribed for the container's lifetime; each FinalizeEvent overload
                // removes it, so an exit after posting does not cancel.
                StudioRuntimeUnity.onApplicationExit += _onApplicationExitCallback;
            }
            
            public Dictionary<string, object> FinalizeEvent(int noTeams, int noTeamMembers, int noProjects, int noOpenScenes)
            {
                // Stopping before the properties are built fixes time_ms at the moment of
                // finalization.
                _stopWatch.Stop();
                
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;
                
                return new Dictionary<string, object>()
                {
                    {"time_ms", _stopWatch.Elapsed.TotalMilliseconds},
                    {"auto_logged_in", IsAutoLoggedIn},
                    {"no_teams", noTeams},
                    {"no_team_members", noTeamMembers},
                    {"no_projects", noProjects},
                    {"no_open_scenes", noOpenScenes}
                };
            }

            public Dictionary<string, object> FinalizeEvent()
            {
                _stopWatch.Stop();
                
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;
                
                return new Dictionary<string, object>()
                {
                    {"time_ms", _stopWatch.Elapsed.TotalMilliseconds},
                    {"auto_logged_in", IsAutoLoggedIn}
                };
            }
        }
    }
}
