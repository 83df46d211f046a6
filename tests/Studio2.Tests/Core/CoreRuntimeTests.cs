using System.Collections.Generic;
using System.Threading.Tasks;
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
            [StudioInject(StudioInjectionKey.ILoginAPI)] private readonly IGreeter _greeter = null;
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

            var panel = new GameObject("panel").AddComponent<GreetingPanel>();

            Assert.Equal("hi", panel.greetingAtAwake);
            Assert.Null(panel.NotAGreeter);
            Object.DestroyImmediate(panel.gameObject);
        }

        [Fact]
        public void InjectableValue_ResolvesItsServiceOnFirstRead()
        {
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
                AsyncThread.RunOnMainThread(() => { ran.Add("now"); ranOnThread = System.Environment.CurrentManagedThreadId; });
                AsyncThread.RunOnMainThread(() => ran.Add("later"), 0.5f);
                AsyncThread.RunUniqueActionOnMainThread("refresh", () => ran.Add("refresh1"));
                AsyncThread.RunUniqueActionOnMainThread("refresh", () => ran.Add("refresh2"));
                AsyncThread.RunOnMainThread(() => throw new System.InvalidOperationException("fails"));
            });
            Assert.Empty(ran);

            var frameThread = System.Environment.CurrentManagedThreadId;
            UnityPlayerLoop.RunFrame(0.1f);
            Assert.Equal(new[] { "now", "refresh2" }, ran);
            Assert.Equal(frameThread, ranOnThread);

            UnityPlayerLoop.RunFrame(0.5f);
            Assert.Equal(new[] { "now", "refresh2", "later" }, ran);
        }

        [Fact]
        public void EventVariable_RaisesOnlyOnANewValueAndReadsAsItsValue()
        {
            var visible = new EventVariable<bool>(true);
            var raised = new List<bool>();
            visible.onValueChanged += (s, v) => raised.Add(v);

            visible.Value = true;
            visible.Value = false;
            visible.RaiseEvent();

            Assert.Equal(new[] { false, false }, raised);
            Assert.True(!visible);
            Assert.False((bool)visible);
        }
    }
}
