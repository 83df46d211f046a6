/*
 * Declares the capability interfaces an outliner item can opt into: folders, secondary selection,
 * visibility, retargeting, transform handles, drag and drop, children, camera follow and renaming.
 * It also holds small enums for recording permission and selection relationship. Several
 * interfaces extend ISceneOutlinerItem, so their implementers must also be outliner items; the
 * others stand alone.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Abstractions.Generics;
using Entities.Helper.Enums;

namespace Assets.Studio2.Scripts.Views.SceneView
{
	public enum RecordingAllowedStates
	{
		/// <summary>
		/// ALLOWED is 0, the default; every other member names one reason recording is blocked.
		/// </summary>
		ALLOWED = 0,

		MAX_CLIPS_DURATION_REACHED = 1,
		ROLE_CANNOT_CREATE = 2,
		NO_PAIRED_LIVE_INPUTS = 3,
		NO_VISIBLE_PAIRED_ENTITY = 4,
		PAIRED_DISCONNECTED_INPUTS = 5
	}

	public enum Relationship
	{
		None = 0,
		Parent = 1,
		Related = 2
	}

	/// <summary>
	/// Folder membership is read through CurrentFolder and changed through SetFolder.
	/// </summary>
	public interface ISupportsFolder : ISceneOutlinerItem
	{
		ISceneOutlinerFolder CurrentFolder { get; }
		void SetFolder(ISceneOutlinerFolder folder);
	}

	public interface ISceneOutlinerFolder : ISceneOutlinerItem
	{
		/// <summary>
		/// Folder contents are an EventList; add and remove go through the two methods below, whose
		/// parameter is named clip but takes any outliner item.
		/// </summary>
		EventList<ISceneOutlinerItem> FolderItems { get; }
		void AddChildItem(ISceneOutlinerItem clip);
		void RemoveChildItem(ISceneOutlinerItem clip);
	}

	public interface ISceneOutlinerClipsInstancer
	{
		void SetIsExportPanelOpen(bool isExportPanelOpen);
		void SetHasClipsOrFolders(bool hasClipsOrFolders);
	}

	public interface ISceneOutlinerParentInstancer
	{
		void SelectChildItem(ISceneOutlinerItem childItem);
		void DeselectChildItem(ISceneOutlinerItem childItem);
	}

	public interface ISecondarySelectable
	{
		Relationship SelectionRelationship { get; }
		bool IsSecondarySelected { get; }
		/// <summary>
		/// Relationship defaults to None when a caller passes only the state.
		/// </summary>
		void SetSecondarySelected(bool state, Relationship relationship = Relationship.None);
	}

	public interface IOutlinerHasContextMenu
	{
		bool HasContextMenu { get; }
	}

	public interface IHasVisibilityState : ISceneOutlinerItem
	{
		EntityVisibilityState VisibilityState { get; }
		bool IsVisible { get; }
		void SetVisibilityState(EntityVisibilityState visibilityState);
	}

	public interface IRetargetable : ISceneOutlinerItem
	{
		bool IsRetargeted { get; }
		IRetargetable RetargetedTo { get; }
		void SetRetargetedTo(IRetargetable item);
	}
	
	public interface IHasTransformHandles : ISceneOutlinerItem
	{
		UITransform Transform { get; }
	}

	public interface IOutlinerDragAndDroppable
	{
		/// <summary>
		/// Sender and receiver roles are separate flags, each with its own setup call.
		/// </summary>
		public bool IsDragAndDropSender { get; }
		public bool IsDragAndDropReceiver { get; }

		public void SetupDragAndDropSender();
		public void SetupDragAndDropReceiver();
	}

	public interface ICanHaveChildren
	{
		public bool CanHaveChildren { get; }
	}
	
	public interface IHasCameraFollow : ISceneOutlinerItem
	{
		public bool IsFollowedByCamera { get; }
		public void SetIsFollowedByCamera(bool isFollowedByCamera);
	}

	public interface IOutlinerRenameable
	{
		public bool canBeRenamed { get; }
		public void StartRename();
		public void StopRename();
		public void RequestRename(string requestedNewName);
		public event System.EventHandler<RenameEntryArgs> onRenameRequested;
	}
}
