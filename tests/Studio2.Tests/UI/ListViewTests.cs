using System.Linq;
using Entities.Abstractions.Generics;
using Studio2.Scripts.UI.Tags;
using Studio2.Scripts.Views.MotionLibrary.SuggestedSearchTags;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.UI
{
    [Collection("UI")]
    public class ListViewTests
    {
        // C5: an instancer makes one entry view per item of its list, in order, and follows the list as items
        // are added, removed and moved; a click on an entry reaches the instancer's listeners.
        [Fact]
        public void InstancerKeepsOneViewPerItemThroughAddsRemovesAndMoves()
        {
            var tagPrefab = new GameObject("Tag");
            tagPrefab.AddComponent<GenericTagEntry>();
            var tagsObject = UnityHost.NewInactive("SuggestedTags");
            var container = UnityHost.NewInactive("Container", tagsObject.transform);
            container.SetActive(true);
            var manager = tagsObject.AddComponent<MotionLibrarySuggestedSearchTagsManager>();
            UnityHost.SetField(manager, "prefabSource", tagPrefab);
            UnityHost.SetField(manager, "container", container.transform);
            tagsObject.SetActive(true);

            var tags = new EventList<string> { "dance", "walk" };
            manager.SetDataSource(tags);
            Assert.Equal(new[] { "dance", "walk" }, Shown(container));

            tags.Add("jump");
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Equal(new[] { "dance", "walk", "jump" }, Shown(container));

            tags.Remove("dance");
            UnityPlayerLoop.RunFrame(0.02f);
            UnityPlayerLoop.RunFrame(0.02f);
            Assert.Equal(new[] { "walk", "jump" }, Shown(container));

            tags.MoveObject(1, 0);
            Assert.Equal(new[] { "jump", "walk" }, Shown(container));

            string clicked = null;
            manager.onTagButtonClicked += (_, tag) => clicked = tag;
            container.transform.GetChild(0).GetComponent<GenericTagEntry>().OnClick();
            Assert.Equal("jump", clicked);

            Object.DestroyImmediate(tagsObject);
            Object.DestroyImmediate(tagPrefab);
        }

        private static string[] Shown(GameObject container)
        {
            return Enumerable.Range(0, container.transform.childCount)
                             .Select(i => container.transform.GetChild(i).GetComponent<GenericTagEntry>())
                             .Where(x => x != null)
                             .Select(x => x.Tag.ToLowerInvariant())
                             .ToArray();
        }
    }
}
