/*
 * Declares what an open scene gives the rest of the runtime: its ids, world, animator controller,
 * clip folders and post-process controller, events for retargeting, folder moves, command-API
 * input and applied remote changes, and one method per kind of edit. StudioSceneManager builds the
 * single active instance from a world loaded from file or newly created. Element and folder
 * operations return tasks, while the clip, constraint, visibility and coil edits are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Connection;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Persistence;
using EntitiesUserFunctions.Interfaces;
using EntityTypes.CommandApiTypes;
using EntityTypes.Enums;
using EntityTypes.Folders;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using Serilog;
using StudioRuntimes.TransformHandles;

namespace StudioRuntimes
{
    /// <summary>
    /// newTarget is null when the actor was detached, as SetActorRetargetTarget describes.
    /// </summary>
    public delegate void ActorRetargetUpdated(NewtonComponent actor, AnimatableComponent previousTarget, AnimatableComponent newTarget);

    /// <summary>An open scene: its world, folders and playback, and every edit the user makes to it (undoable).</summary>
    public interface IStudioScene
    {
        /// <summary>
        /// StudioSceneManager names the world file after this id and compares it with the id given
        /// to CloseScene.
        /// </summary>
        SceneId sceneId { get; }
        ProjectId projectId { get; }
        World world { get; }
        /// <summary>
        /// StudioSceneManager pauses this controller when it closes the scene.
        /// </summary>
        WorldAnimatorController worldAnimatorController { get; }
        EventList<StudioFolder> ClipFolders { get; }
        IPostProcessController postProcessController { get; }

        event ActorRetargetUpdated onActorRetargetUpdated;
        event EventHandler<SceneElementFolderChangeArgs> onSceneElementFolderChangeArgs;
        /// <summary>
        /// Calibration has its own input type; start and stop recording share
        /// CommandAPIRecordingInput.
        /// </summary>
        event EventHandler<CommandAPICalibrationInput> onCalibrateCommand;
        event EventHandler<CommandAPIRecordingInput> onStartRecordingCommand;
        event EventHandler<CommandAPIRecordingInput> onStopRecordingCommand;
        /// <summary>Raised after changes made by another session of a shared scene were applied.</summary>
        event EventHandler<SerializedPropertyChange> onRemoteChangesApplied;

        bool Undo();
        bool Redo();

        /// <summary>
        /// This overload takes a plain Entity; the generic one also needs the backend asset type.
        /// </summary>
        Task CreateSceneElement(Entity entity);
        /// <summary>Adds an element of a backend asset type (an actor, a character…) to the scene.</summary>
        Task CreateSceneElement<T>(T element, RmpAssetType assetType) where T : ISceneElement;
        void SetActorProfileData(Entity actor, ActorProfileData data);
        Task DeleteSceneElement(ISceneElement element);
        void RemoveComponent(EntityComponent component);
        void RenameEntity(Entity entity, string newName);
        void RenameClip(AnimationClip clip, string newName);
        void RenameClipGroup(ClipGroup clipGroup, string newName);

        Task CreateFolder(string name, string identifier, FolderCategory category);
        void RenameFolder(string newName, StudioFolder folder);
        Task DeleteFolder(StudioFolder folder, bool deleteContents);
        /// <summary>
        /// Try-style lookup: the bool says whether the element is in a folder, and folderId names
        /// it when true.
        /// </summary>
        bool IsInFolder(ISceneElement element, out FolderId folderId);
        Task UpdateAssetToFolder(ISceneElement element, StudioFolder folder);

        void SetActiveClip(IClipPlayer clip);
        void DeselectActiveClip();
        void SetClipMainTarget(AnimationClip clip, AnimatableComponent target);
        /// <summary>
        /// The play range belongs to a clip player, while the range and trim commands below apply
        /// to one layer of an AnimationClip.
        /// </summary>
        void PlayRangeChangeCommand(IClipPlayer clipPlayer, TimeRangeLong playRange);
        void RangeChangeCommand(AnimationClip clip, BaseLayer layer, TimeRangeLong range);
        void TrimLayerCommand(AnimationClip clip, BaseLayer layer, TimeRangeLong range);

        /// <summary>Records a transform edit already shown (from <paramref name="from"/> to <paramref name="to"/>) as one undoable step.</summary>
        void TransformChangeCommand(Entity entity, TransformType type, System.Numerics.Vector3 from, System.Numerics.Vector3 to);

        /// <summary>Retargets an actor to a character's animatable, or detaches it when null; raises onActorRetargetUpdated.</summary>
        void SetActorRetargetTarget(NewtonComponent actor, AnimatableComponent target);

        /// <summary>
        /// Takes a whole list of commands for one newton rather than a single change.
        /// </summary>
        void NewtonPairingBundledCommands(List<ICommand> commands, NewtonComponent newton);

        void RequestSetLocomotionFilter(IActorClip clip, bool enable);
        void SetActiveSnapSpacing(IActorClip clip, bool enable);
        void SetKneePopFilterState(IActorClip clip, bool enable);
        /// <summary>
        /// These two constraint switches, unlike the other clip switches, are given a logger by the
        /// caller.
        /// </summary>
        void SetTreadmillConstraint(IActorClip clip, bool enable, ILogger logger);
        void SetToeBendConstraint(IActorClip clip, bool enable, ILogger logger);
        /// <summary>
        /// Returns a handle instead of taking a value, so the step height is changed through the
        /// handle rather than in this call.
        /// </summary>
        IFloatChangeHandle RequestHandleForStepHeightChange(IActorClip clip);
        void EditBoolCurve(AnimationAction action, FloatCurve curve, List<EditCurveOperation> operations);
        void RevertLocomotionFootLocks(BaseLayer layer);
        void ChangeFaceCaptureConfiguration(IActorClip clip, FaceCorrectionConfiguration configuration);

        /// <summary>
        /// Whole-entity visibility and humanoid mesh visibility use separate state types.
        /// </summary>
        void ChangeEntityVisibilityState(AnimatableComponent animatable, EntityVisibilityState state);
        void ChangeHumanoidMeshVisibilityState(AnimatableComponent animatable, MeshVisibilityState state);

        void SetCoilUsesCustomHeight(CoilProComponent coilPro, bool useCustomHeight);
        /// <summary>
        /// Takes the entity holding the coil, while the other coil methods take the
        /// CoilProComponent directly; the height is changed through the returned handle.
        /// </summary>
        IFloatChangeHandle RequestHandleForCoilProHeightChange(Entity coilProEntity);
        void ChangeCoilProVisibility(CoilProComponent coilPro, EntityVisibilityState state);
        void ChangeCoilCaptureSpaceVisibility(CoilProComponent coilPro, bool visible);
        void FlipCoilPro(CoilProComponent coilPro, bool upsideDown);
        void ResetCoilProToOrigin(CoilProComponent coilPro);
    }
}
