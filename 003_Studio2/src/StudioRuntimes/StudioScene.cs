/*
 * An open scene that routes its edits, with those of the Edits part, through one undo history:
 * scene elements, components, names, actor profiles and the folders that group clips. Each edit
 * becomes a DelegateCommand, or a BundledCommand for several, so undo and redo replay both halves.
 * Folder membership is stored as element guids in each StudioFolder's folderContents, and every
 * move or folder entry rename raises onSceneElementFolderChangeArgs. The scene owns its animator
 * and post-process controllers, and clips recorded with a folder in their context are placed into
 * that folder. Command API input is only forwarded as events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Connection;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Persistence;
using EntitiesUserFunctions;
using EntitiesUserFunctions.Commands;
using EntitiesUserFunctions.Interfaces;
using EntityTypes.CommandApiTypes;
using EntityTypes.Folders;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.TransformHandles;

namespace StudioRuntimes
{
    /// <summary>An open scene. Every edit goes through the undo history as a command.</summary>
    public partial class StudioScene : IStudioScene
    {
        /// <summary>
        /// The one history for both parts of the class; Undo and Redo return its result.
        /// </summary>
        private readonly CommandHistory _history = new CommandHistory();

        public StudioScene(SceneId sceneId, ProjectId projectId, World world)
        {
            this.sceneId = sceneId;
            this.projectId = projectId;
            this.world = world;
            worldAnimatorController = new WorldAnimatorController(world);
            postProcessController = new PostProcessController(world);
            // Recorded clips are sorted into folders through this handler, outside the undo
            // history.
            worldAnimatorController.onClipRecorded += WorldAnimatorController_onClipRecorded;
        }

        public SceneId sceneId { get; }
        public ProjectId projectId { get; }
        public World world { get; }
        public WorldAnimatorController worldAnimatorController { get; }
        public EventList<StudioFolder> ClipFolders { get; } = new EventList<StudioFolder>();
        public IPostProcessController postProcessController { get; }

        public event ActorRetargetUpdated onActorRetargetUpdated;
        public event EventHandler<SceneElementFolderChangeArgs> onSceneElementFolderChangeArgs;
        public event EventHandler<CommandAPICalibrationInput> onCalibrateCommand;
        public event EventHandler<CommandAPIRecordingInput> onStartRecordingCommand;
        public event EventHandler<CommandAPIRecordingInput> onStopRecordingCommand;
        public event EventHandler<SerializedPropertyChange> onRemoteChangesApplied;

        public bool Undo() => _history.Undo();

        public bool Redo() => _history.Redo();

        /// <summary>Entry of the Command API: asks the open views to calibrate or to start or stop recording.</summary>
        public void ReceiveCalibrateCommand(CommandAPICalibrationInput input) => onCalibrateCommand?.Invoke(this, input);

        /// <summary>
        /// The start flag chooses which of the two events receives the input.
        /// </summary>
        public void ReceiveRecordingCommand(CommandAPIRecordingInput input, bool start) =>
            (start ? onStartRecordingCommand : onStopRecordingCommand)?.Invoke(this, input);

        internal void RaiseActorRetargetUpdated(NewtonComponent actor, AnimatableComponent previousTarget, AnimatableComponent newTarget) =>
            onActorRetargetUpdated?.Invoke(actor, previousTarget, newTarget);

        #region Scene elements

        public Task CreateSceneElement(Entity entity)
        {
            _history.Execute(new DelegateCommand(() => world.AddEntity(entity), () => world.RemoveEntity(entity)));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only entities can be added; any other element throws, and the asset type only appears in
        /// the message.
        /// </summary>
        public Task CreateSceneElement<T>(T element, RmpAssetType assetType) where T : ISceneElement =>
            element is Entity entity
                ? CreateSceneElement(entity)
                : throw new ArgumentException($"A {assetType} asset is added as an entity", nameof(element));

        /// <summary>
        /// Applies a profile (name, colour, measurements) to an actor as one undoable step; its undo goes back to the
        /// profile as it was when the profile panel's edit began.
        /// </summary>
        public void SetActorProfileData(Entity actor, ActorProfileData data)
        {
            var profile = actor.GetComponent<ActorProfileComponent>() ?? throw new ArgumentException($"{actor.name} has no actor profile", nameof(actor));
            // The snapshot taken when the panel edit began is the undo state, falling back to the
            // current profile; it is cleared so the next edit takes a new one.
            var before = profile.profileBeforeEdit ?? new ActorProfileData(profile);
            profile.profileBeforeEdit = null;
            // The data is copied, so later changes to the caller's object do not reach the
            // recorded redo.
            var after = new ActorProfileData(data.Name, data.Color, data.Measurements);
            _history.Execute(new DelegateCommand(() => profile.SetFromActorProfileData(after), () => profile.SetFromActorProfileData(before)));
        }

        public Task DeleteSceneElement(ISceneElement element)
        {
            switch (element)
            {
                case Entity entity:
                    // an actor's removal ends its pairings as unpairing does, and its undo pairs them again
                    var newton = entity.GetComponent<NewtonComponent>();
                    // The pairings are read inside the do action, so each redo unpairs whatever is
                    // paired at that moment, and undo re-pairs the list from the last removal.
                    List<BaseLiveAction> paired = null;
                    _history.Execute(new DelegateCommand(() =>
                    {
                        // An entity without a NewtonComponent gets an empty list, so no pairing
                        // calls run.
                        paired = newton?.GetPairedLiveActions().ToList() ?? new List<BaseLiveAction>();
                        paired.ForEach(liveAction => world.SetPairing(newton, liveAction.layerRole, null));
                        world.RemoveEntity(entity);
                    }, () =>
                    {
                        // The entity is added back before its pairings are restored.
                        world.AddEntity(entity);
                        paired.ForEach(liveAction => world.SetPairing(newton, liveAction.layerRole, liveAction));
                    }));
                    break;
                case IClipPlayer clip:
                    _history.Execute(DeleteClipCommand(clip));
                    break;
                default:
                    // Null also lands here, with an empty type name in the message.
                    throw new ArgumentException($"{element?.GetType().Name} is not an element of the scene", nameof(element));
            }

            return Task.CompletedTask;
        }

        public void RemoveComponent(EntityComponent component)
        {
            var entity = component.entity;
            // An element without an entity, and any transform, is ignored and records nothing.
            if (entity == null || component is TransformComponent)
                return;

            _history.Execute(new DelegateCommand(() => entity.RemoveComponent(component), () => entity.AddComponent(component)));
        }

        public void RenameEntity(Entity entity, string newName) =>
            Rename(entity.name, newName, entity.Rename);

        public void RenameClip(AnimationClip clip, string newName) =>
            Rename(clip.name, newName, name => RenameClipPlayer(clip, name));

        public void RenameClipGroup(ClipGroup clipGroup, string newName) =>
            Rename(clipGroup.name, newName, name => RenameClipPlayer(clipGroup, name));

        private void RenameClipPlayer(IClipPlayer clip, string name)
        {
            clip.Rename(name);
            // Only a clip in a folder raises Update, with that folder as both source and
            // destination.
            if (GetFolderOf(clip) is StudioFolder folder)
                onSceneElementFolderChangeArgs?.Invoke(this, new SceneElementFolderChangeArgs(StudioSceneFolderOperation.Update, clip, folder, folder));
        }

        private void Rename(string oldName, string newName, Action<string> rename)
        {
            // Null, blank and unchanged names record nothing.
            if (string.IsNullOrWhiteSpace(newName) || oldName == newName)
                return;

            _history.Execute(new DelegateCommand(() => rename(newName), () => rename(oldName)));
        }

        #endregion

        #region Folders

        public Task CreateFolder(string name, string identifier, FolderCategory category)
        {
            // Each call makes a new folder id, and redo re-adds the same folder instance.
            var folder = new StudioFolder(name, identifier, new FolderId(Guid.NewGuid().ToString()), category);
            _history.Execute(new DelegateCommand(() => ClipFolders.Add(folder), () => ClipFolders.Remove(folder)));
            return Task.CompletedTask;
        }

        public void RenameFolder(string newName, StudioFolder folder) =>
            Rename(folder.name, newName, name => folder.name = name);

        public Task DeleteFolder(StudioFolder folder, bool deleteContents)
        {
            var contents = world.animation.sceneAnimationClips.Where(c => folder.folderContents.Contains(c.guid)).ToList();
            // Each clip in the folder is deleted or moved to the root, and removing the folder
            // comes last; all of it is one undo step.
            var commands = contents.Select(clip => deleteContents ? DeleteClipCommand(clip) : MoveCommand(clip, folder, null)).ToList();
            commands.Add(new DelegateCommand(() => ClipFolders.Remove(folder), () => ClipFolders.Add(folder)));
            _history.Execute(new BundledCommand(commands));
            return Task.CompletedTask;
        }

        public bool IsInFolder(ISceneElement element, out FolderId folderId)
        {
            // A null element, or one in no folder, gives a null id and false.
            folderId = element == null ? null : GetFolderOf(element)?.folderId;
            return folderId != null;
        }

        /// <summary>Moves a scene element into a folder, or to the root when <paramref name="folder"/> is null.</summary>
        public Task UpdateAssetToFolder(ISceneElement element, StudioFolder folder)
        {
            var source = GetFolderOf(element);
            // Moving to the folder the element is already in records nothing.
            if (source != folder)
                _history.Execute(MoveCommand(element, source, folder));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Folders are searched in list order and the first holding the guid wins.
        /// </summary>
        private StudioFolder GetFolderOf(ISceneElement element) =>
            ClipFolders.FirstOrDefault(f => f.folderContents.Contains(element.guid));

        /// <summary>
        /// Undo swaps the folders, so it raises a Move event of its own.
        /// </summary>
        private ICommand MoveCommand(ISceneElement element, StudioFolder from, StudioFolder to) =>
            new DelegateCommand(() => Move(element, from, to), () => Move(element, to, from));

        private ICommand DeleteClipCommand(IClipPlayer clip)
        {
            // The folder and the active state are read when the command is built, not when it
            // runs, and undo restores them from these values.
            var folder = GetFolderOf(clip);
            var wasActive = world.activeClip == clip;
            return new DelegateCommand(
                () =>
                {
                    // The clip is deselected before it leaves the scene.
                    if (world.activeClip == clip)
                        world.ClearActiveClip();
                    folder?.folderContents.Remove(clip.guid);
                    world.animation.sceneAnimationClips.Remove(clip);
                },
                () =>
                {
                    world.animation.sceneAnimationClips.Add(clip);
                    folder?.folderContents.Add(clip.guid);
                    // The clip becomes active again only if it was active when the command was
                    // built.
                    if (wasActive)
                        world.SetActiveClip(clip);
                });
        }

        private void Move(ISceneElement element, StudioFolder from, StudioFolder to)
        {
            from?.folderContents.Remove(element.guid);
            to?.folderContents.Add(element.guid);
            // The event fires for every move, including undo and redo.
            onSceneElementFolderChangeArgs?.Invoke(this, new SceneElementFolderChangeArgs(StudioSceneFolderOperation.Move, element, from, to));
        }

        private void WorldAnimatorController_onClipRecorded(object sender, (IClipPlayer clip, RecordingContext context) recorded)
        {
            // A recording with no context, no folder id or an unknown folder id leaves the clip at
            // the root.
            var folder = recorded.context?.FolderId == null ? null : ClipFolders.FirstOrDefault(f => f.folderId == recorded.context.FolderId);
            if (folder != null)
                Move(recorded.clip, null, folder);
        }

        #endregion
    }
}
