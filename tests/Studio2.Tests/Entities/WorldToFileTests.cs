/*
 * Saves a world through WorldToFileHelper and checks that it loads back equal. A scene opens in a
 * temporary scene manager and is filled with the shared actor and suit plus a coil entity. A
 * two-frame take is recorded, then the helper saves and the test reads the file back. It compares
 * the JSON of both worlds and checks hierarchy, root links, component settings, and the clip's
 * targets and keys on the loaded copy. The saved file and the open scene are removed in finally.
 */
using System;
using System.IO;
using System.Linq;
using Entities.Animation;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper.Enums;
using Entities.Persistence;
using EntityTypes;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Helpers;
using StudioRuntimes.Managers;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Entities
{
    public class WorldToFileTests
    {
        [Fact]
        public async System.Threading.Tasks.Task A10_WorldToFileHelper_saves_the_active_world_and_it_loads_back_equal()
        {
            // A Guid in the folder name keeps each run's scene storage apart.
            var manager = new StudioSceneManager(Path.Combine(Path.GetTempPath(), "studio2-scenes-" + Guid.NewGuid()));
            // A unique world name gives a unique file path under persistentDataPath.
            var scene = manager.OpenScene(new SceneId("scene-a10"), new ProjectId("project-a10"), "A10 world " + Guid.NewGuid());
            var world = scene.world;

            // The world is populated only when the freshly opened scene has no root entities.
            var actor = world.RootEntities.Count == 0 ? BuildWorld(world) : null;
            // Index 0 is the suit live action BuildWorld moved into this world.
            var suit = world.animation.sceneLiveActions[0];
            await scene.worldAnimatorController.Record(TimeLong.zero, "Take", new RecordingContext());
            suit.PushFrame(EntityTestWorlds.Frame(1.0, 1f));
            suit.PushFrame(EntityTestWorlds.Frame(1.1, 1.05f));
            await scene.worldAnimatorController.StopRecording(TimeLong.zero, null, false, false);

            // The manager holding the open scene is registered under the scene-manager key before
            // the helper is created and asked to save.
            DependencySolver.Register(StudioInjectionKey.IStudioSceneManager, manager);
            var helper = new GameObject("WorldToFileHelper").AddComponent<WorldToFileHelper>();
            helper.SaveCurrentWorldToFile();

            var path = Path.Combine(StudioRuntimeUnity.persistentDataPath, world.Name);
            try
            {
                var loaded = Serializer.WorldSerializer.LoadWorldResource(path);

                // Equal JSON covers the data; the checks after it cover object links rebuilt on
                // load, which the JSON comparison cannot show.
                Assert.Equal(Serializer.WorldSerializer.ToJson(world), Serializer.WorldSerializer.ToJson(loaded));
                var loadedActor = loaded.RootEntities.Single(e => e.guid == actor.guid);
                Assert.Equal("Head", loadedActor.children[0].children[0].name);
                // The Head's root must be the loaded actor, so parent links are rebuilt across two
                // levels.
                Assert.Same(loadedActor, loadedActor.children[0].children[0].root);
                Assert.Equal(EntityVisibilityState.Hidden, loadedActor.GetComponent<AnimatableComponent>().entityVisibilityState);
                Assert.True(loaded.RootEntities.Single(e => e.name == "Coil").GetComponent<CoilProComponent>().UseCustomHeight);

                var clip = (ActorClip)loaded.animation.sceneAnimationClips.Single();
                Assert.Same(loadedActor, clip.mainTarget.component.entity);
                Assert.Same(loadedActor, clip.GetBodyLayer().GetAnimatableTarget(AnimationClip.TargetAnimatableKey).target.component.entity);
                // Two frames were pushed during the recording, so two Hips position keys are
                // expected.
                Assert.Equal(2, clip.GetBodyLayer().action.baseFCurves.GetBaseCurve(AnimationClip.GetCurvePath("Hips", AnimationClip.PositionProperty)).keyCount);
            }
            finally
            {
                File.Delete(path);
                manager.CloseActiveScene();
            }
        }

        /// <summary>
        /// Moves the shared test actor and suit into the given world, hides the actor, moves it off
        /// the origin and adds a coil with a custom height, so the saved file carries values other
        /// than defaults.
        /// </summary>
        private static global::Entities.Entity BuildWorld(World world)
        {
            var template = EntityTestWorlds.CreateWorldWithActor(out var actor, out var suit);
            // ToList takes a snapshot, so entities can be removed from the template while looping.
            foreach (var entity in template.RootEntities.ToList())
            {
                template.RemoveEntity(entity);
                world.AddEntity(entity);
            }

            // The suit's live action is moved over too; it still refers to the suit entity just
            // moved.
            world.animation.sceneLiveActions.Add(suit);
            actor.GetComponent<AnimatableComponent>().entityVisibilityState = EntityVisibilityState.Hidden;
            actor.transform.localPosition = new System.Numerics.Vector3(1, 0, 2);

            var coil = new global::Entities.Entity("Coil");
            coil.AddComponent(new CoilProComponent("COIL-1")).UseCustomHeight = true;
            world.AddEntity(coil);
            return actor;
        }
    }
}
