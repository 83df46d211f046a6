/*
 * Covers dependency injection and the main-thread helpers. Fields marked StudioInject are filled
 * from DependencySolver registrations by the time base.Awake returns, and a registration of the
 * wrong type leaves its field null. Solve keeps assigned values unless asked to override, and
 * StudioInjectableValue resolves on first read. The file also checks that AsyncThread queues work
 * from worker threads into frames, that Instantiate gives copies their own EventVariable and
 * EventList, and that EventVariable raises only on a new value or an explicit RaiseEvent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using Studio2.Scripts.DependencyInjection;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Core
{
    [Collection("UnityPlayerLoop")]
    public class CoreRuntimeTests
    {
        public interface IGreeter
        {
            string Greet();
        }

        private class Greeter : IGreeter
        {
            public string Greet() => "hi";
        }

        // Injected the way the first commit's presenters are: private readonly fields, used right after base.Awake().
        public class GreetingPanel : InjectableMonoBehaviour
        {
            /// <summary>
            /// A readonly field with a null initializer, which the injector still writes; Awake
            /// reads it straight after base.Awake().
            /// </summary>
            [StudioInject(StudioInjectionKey.ILoginAPI)] private readonly IGreeter _greeter = null;
            /// <summary>
            /// Its key is registered with a Greeter, which is not an EventVariable&lt;int&gt;, and
            /// the test expects the field to stay null.
            /// </summary>
            [StudioInject(StudioInjectionKey.TeamAPI)] private readonly EventVariable<int> _notAGreeter = null;

            public string greetingAtAwake;

            protected override void Awake()
            {
                base.Awake();
                greetingAtAwake = _greeter.Greet();
            }

            public EventVariable<int> NotAGreeter => _notAGreeter;
        }

        [Fact]
        public void InjectableBehaviour_HasItsReadonlyFieldsFilledWhenBaseAwakeReturns()
        {
            DependencySolver.Register(StudioInjectionKey.ILoginAPI, new Greeter());
            DependencySolver.Register(StudioInjectionKey.TeamAPI, new Greeter());

            // On an active object AddComponent runs Awake at once, so greetingAtAwake is already
            // set on the next line.
            var panel = new GameObject("panel").AddComponent<GreetingPanel>();

            Assert.Equal("hi", panel.greetingAtAwake);
            Assert.Null(panel.NotAGreeter);
            Object.DestroyImmediate(panel.gameObject);
        }

        [Fact]
        public void Solve_KeepsValuesAlreadyAssignedUnlessAskedToOverride()
        {
            var original = new Greeter();
            var registered = new Greeter();
            DependencySolver.Register(StudioInjectionKey.IIncidentManager, registered);
            var holder = new GreeterHolder(original);

            // With false, a field that already holds a value is left as it is.
            DependencySolver.Solve(holder, false);
            Assert.Same(original, holder.Greeter);

            // The default call overrides, replacing the constructor's value with the registered
            // one.
            DependencySolver.Solve(holder);
            Assert.Same(registered, holder.Greeter);
        }

        private class GreeterHolder
        {
            [StudioInject(StudioInjectionKey.IIncidentManager)] private readonly IGreeter _greeter;

            public GreeterHolder(IGreeter greeter)
            {
                _greeter = greeter;
            }

            public IGreeter Greeter => _greeter;
        }

        [Fact]
        public void InjectableValue_ResolvesItsServiceOnFirstRead()
        {
            // Created before anything is registered under its key, so the service can only be
            // resolved when Value is read.
            var value = new StudioInjectableValue<IGreeter>(StudioInjectionKey.IInfoManager);
            var greeter = new Greeter();
            DependencySolver.Register(StudioInjectionKey.IInfoManager, greeter);

            Assert.Same(greeter, value.Value);
        }

        [Fact]
        public async Task AsyncThread_RunsWorkFromOtherThreadsInTheFrameLoop()
        {
            var ran = new List<string>();
            int? ranOnThread = null;

            await Task.Run(() =>
            {
                // Everything is queued from a worker thread, and nothing runs until the frame loop
                // does, as the empty check after the await shows.
                AsyncThread.RunOnMainThread(() => { ran.Add("now"); ranOnThread = System.Environment.CurrentManagedThreadId; });
                AsyncThread.RunOnMainThread(() => ran.Add("later"), 0.5f);
                AsyncThread.RunUniqueActionOnMainThread("refresh", () => ran.Add("refresh1"));
                // The same key twice: only the later action, refresh2, is expected to run.
                AsyncThread.RunUniqueActionOnMainThread("refresh", () => ran.Add("refresh2"));
                // A throwing action is queued as well; the frame still runs the others, and
                // RunFrame does not throw.
                AsyncThread.RunOnMainThread(() => throw new System.InvalidOperationException("fails"));
            });
            Assert.Empty(ran);

            var frameThread = System.Environment.CurrentManagedThreadId;
            // After 0.1 s the half-second delay has not passed; after a further 0.5 s frame, 0.6 s
            // in all, it has.
            UnityPlayerLoop.RunFrame(0.1f);
            Assert.Equal(new[] { "now", "refresh2" }, ran);
            Assert.Equal(frameThread, ranOnThread);

            UnityPlayerLoop.RunFrame(0.5f);
            Assert.Equal(new[] { "now", "refresh2", "later" }, ran);
        }

        public class ListPanel : MonoBehaviour
        {
            [SerializeField] private EventVariable<bool> _isExpanded = new EventVariable<bool>();
            public EventList<string> entries = new EventList<string>();

            public EventVariable<bool> IsExpanded => _isExpanded;
        }

        [Fact]
        public void InstantiatedCopy_GetsItsOwnEventVariablesAndListsWithTheirValues()
        {
            var original = new GameObject("list").AddComponent<ListPanel>();
            original.IsExpanded.Value = true;
            original.entries.Add("a");

            // A null parent puts the copy at the scene root.
            var copy = Object.Instantiate(original, (Transform)null);
            copy.entries.Add("b");

            Assert.True(copy.IsExpanded);
            Assert.NotSame(original.IsExpanded, copy.IsExpanded);
            Assert.Equal(new[] { "a" }, original.entries);
            Assert.Equal(new[] { "a", "b" }, copy.entries);
            Object.DestroyImmediate(original.gameObject);
            Object.DestroyImmediate(copy.gameObject);
        }

        [Fact]
        public void EventVariable_RaisesOnlyOnANewValueAndReadsAsItsValue()
        {
            var visible = new EventVariable<bool>(true);
            var raised = new List<bool>();
            visible.onValueChanged += (s, v) => raised.Add(v);

            // Setting the value it already holds, true, raises nothing.
            visible.Value = true;
            visible.Value = false;
            // RaiseEvent raises with the current value even though it did not change, which gives
            // the second false.
            visible.RaiseEvent();

            Assert.Equal(new[] { false, false }, raised);
            // EventVariable<bool> converts to bool, so both ! and the cast read its Value.
            Assert.True(!visible);
            Assert.False((bool)visible);
        }
    }
}
