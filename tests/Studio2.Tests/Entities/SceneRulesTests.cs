/*
 * Tests scene-level rules in three areas. Property watches on a world must fire for one component
 * and property only, and only on a real change. Renames must undo and redo, and a fresh edit drops
 * the redo history. In clip folders a clip sits in at most one folder, and deleting a folder
 * either keeps or deletes its clips, both reversible by Undo. CreateScene wraps the shared actor
 * world in a StudioScene.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Entities;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Events;
using Entities.Helper.Enums;
using Entities.Persistence;
using EntityTypes.Folders;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using Xunit;

namespace Studio2.Tests.Entities
{
    public class SceneRulesTests
    {
        private static StudioScene CreateScene(out Entity actor)
        {
            // The suit live action is not needed here and is discarded.
            var world = EntityTestWorlds.CreateWorldWithActor(out actor, out _);
            return new StudioScene(new SceneId("scene"), new ProjectId("project"), world);
        }

        [Fact]
        public void Property_watch_fires_for_the_watched_component_and_property_only()
        {
            var world = EntityTestWorlds.CreateWorldWithActor(out var actor, out _);
            var hips = actor.children[0];
            var fired = new List<ComponentPropertyChangedEvent>();
            world.OnComponentPropertyValueChanged += (_, e) => fired.Add(e);
            // The returned key identifies this watch in the events and is needed to unregister it.
            var watch = world.RegisterComponentPropertyValueChange(actor.transform, nameof(TransformComponent.localPosition));

            actor.transform.localScale = new Vector3(2, 2, 2);                 // other property
            hips.transform.localPosition = new Vector3(0, 1, 0);               // other component
            // A change on a different component of the same entity must also stay silent.
            actor.GetComponent<AnimatableComponent>().entityVisibilityState = EntityVisibilityState.Hidden;
            actor.transform.localPosition = new Vector3(3, 0, 0);              // watched
            actor.transform.localPosition = new Vector3(3, 0, 0);              // same value: no change

            // Of the five assignments, only the first change to the watched property fires.
            var change = Assert.Single(fired);
            Assert.Equal(watch, change.Key);
            Assert.Same(actor.transform, change.Component);
            Assert.Equal(new Vector3(3, 0, 0), change.Value);

            world.UnRegisterComponentPropertyValueChange(watch);
            actor.transform.localPosition = Vector3.Zero;
            // After unregistering, a further change adds no event.
            Assert.Single(fired);
        }

        [Fact]
        public async Task Undo_and_redo_of_a_rename()
        {
            var scene = CreateScene(out var actor);
            var renames = new List<string>();
            actor.onEntityRenamed += (_, name) => renames.Add(name);

            scene.RenameEntity(actor, "Alice");
            scene.RenameEntity(actor, "Alice");   // no change, no step
            Assert.Equal("Alice", actor.name);

            Assert.True(scene.Undo());
            Assert.Equal("Actor", actor.name);
            // Only one rename was recorded, so a second Undo finds nothing and returns false.
            Assert.False(scene.Undo());

            Assert.True(scene.Redo());
            Assert.Equal("Alice", actor.name);
            Assert.False(scene.Redo());
            // onEntityRenamed fires for the rename, the undo and the redo; the no-op rename adds
            // nothing, so there are three names.
            Assert.Equal(new[] { "Alice", "Actor", "Alice" }, renames);

            // a new edit after an undo drops what could be redone
            scene.Undo();
            // Creating a folder is the new edit that follows the undo.
            await scene.CreateFolder("Takes", "Takes", FolderCategory.Clips);
            Assert.False(scene.Redo());
            // The undone rename stays undone because its redo was dropped.
            Assert.Equal("Actor", actor.name);
        }

        [Fact]
        public async Task Moving_a_clip_between_folders_keeps_it_in_one_folder_and_deleting_a_folder_keeps_or_deletes_its_clips()
        {
            var scene = CreateScene(out var actor);
            var clip = new ActorClip("Walk");
            var other = new ActorClip("Run");
            scene.world.animation.sceneAnimationClips.Add(clip);
            scene.world.animation.sceneAnimationClips.Add(other);
            await scene.CreateFolder("A", "A", FolderCategory.Clips);
            await scene.CreateFolder("B", "B", FolderCategory.Clips);
            // The folders are listed in creation order.
            var a = scene.ClipFolders[0];
            var b = scene.ClipFolders[1];
            var moves = new List<SceneElementFolderChangeArgs>();
            scene.onSceneElementFolderChangeArgs += (_, e) => moves.Add(e);

            // Moving from a to b must take the clip out of a, which the IsPopulated check
            // confirms.
            await scene.UpdateAssetToFolder(clip, a);
            await scene.UpdateAssetToFolder(clip, b);
            Assert.True(scene.IsInFolder(clip, out var folderId));
            Assert.Equal(b.folderId, folderId);
            Assert.False(a.IsPopulated());
            // The first move comes from no folder, so its source is null.
            Assert.Equal(new[] { (null, a), (a, b) }, moves.Select(m => (m.source, m.destination)));

            // A null destination takes the clip out of every folder.
            await scene.UpdateAssetToFolder(clip, null);
            Assert.False(scene.IsInFolder(clip, out _));
            scene.Undo();
            Assert.True(scene.IsInFolder(clip, out folderId));
            Assert.Equal(b.folderId, folderId);

            // Passing false keeps the folder's clips in the scene, now in no folder.
            await scene.DeleteFolder(b, false);
            Assert.DoesNotContain(b, scene.ClipFolders);
            Assert.Contains(clip, scene.world.animation.sceneAnimationClips);
            Assert.False(scene.IsInFolder(clip, out _));

            await scene.UpdateAssetToFolder(other, a);
            // Passing true deletes the folder's clips with it; the undo restores both the clip and
            // its membership in a.
            await scene.DeleteFolder(a, true);
            Assert.DoesNotContain(other, scene.world.animation.sceneAnimationClips);
            scene.Undo();
            Assert.Contains(other, scene.world.animation.sceneAnimationClips);
            Assert.True(scene.IsInFolder(other, out folderId));
            Assert.Equal(a.folderId, folderId);
        }
    }
}
