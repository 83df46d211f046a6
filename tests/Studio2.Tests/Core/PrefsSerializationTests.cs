using System.Linq;
using Entities.Abstractions.Generics;
using Newtonsoft.Json;
using Xunit;

namespace Studio2.Tests.Core
{
    // The player prefs file (A2) keeps event lists and variables as plain JSON and reads them back into the same
    // live objects the program listens to.
    public class PrefsSerializationTests
    {
        private class Prefs
        {
            /// <summary>
            /// The field is readonly, yet its items must come back after loading.
            /// </summary>
            public readonly EventList<string> liveForwardItems = new EventList<string>();
            public EventVariable<bool> showOwnScenesOnly = new EventVariable<bool>(false);
            public EventVariable<float> userScale = new EventVariable<float>(1f);
        }

        [Fact]
        public void EventListsAndVariables_RoundTripThroughJson()
        {
            var prefs = new Prefs();
            prefs.liveForwardItems.Add("Blender");
            prefs.liveForwardItems.Add("Unity");
            prefs.showOwnScenesOnly.Value = true;
            prefs.userScale.Value = 1.5f;

            var json = JsonConvert.SerializeObject(prefs);
            var loaded = JsonConvert.DeserializeObject<Prefs>(json);

            Assert.Equal(new[] { "Blender", "Unity" }, loaded.liveForwardItems.ToArray());
            Assert.True(loaded.showOwnScenesOnly);
            // The cast reads the variable's value.
            Assert.Equal(1.5f, (float)loaded.userScale);
        }
    }
}
