using System;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using EntityTypes.Enums;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UIClip : BaseSceneOutlinerItem, ISupportsFolder
    {
        /// <summary>
        /// Whether the clip is a clip group. Either correct or incorrect groups.
        /// </summary>
        public bool IsClipGroup { get; }

        /// <summary>
        /// Duration of the whole clip.
        /// </summary>
        public float Duration { get; }
        
        /// <summary>
        /// [DEPRECATED]
        /// Clip view layer preview has been replaced by Outside-in editing.
        /// Could be used for origin of a clip.
        /// </summary>
        public int ClipMotionsCount => ClipMotions.Length;
        public UIClipMotion[] ClipMotions { get; }
        
        public ISceneOutlinerFolder CurrentFolder { get; private set; }
        
        /// <summary>
        /// A flag used in the Export panel. If selected, the item is currently marked for export. Used with left click + ctrl.
        /// Only makes sense on clips.
        /// </summary>
        public bool IsSelectedForExport { get; private set; } = false;
        
        public bool IsActiveClip { get; private set; } = false;
        public bool IsRecordedUsingCoil { get; }
        public DragAndDropSenderInitializationArgs SenderInitializationArgs { get; }

        public event EventHandler<bool> onSelectedForExportChanged;

        public UIClip(string name, Guid guid, DragAndDropSenderInitializationArgs senderInitializationArgs, float duration, bool isClipGroup, bool isRecordedUsingCoil, UIClipMotion[] clipMotions)
            : base(name, guid, SceneElementType.Clip)
        {
            SenderInitializationArgs = senderInitializationArgs;
            Duration = duration;
            IsClipGroup = isClipGroup;
            IsRecordedUsingCoil = isRecordedUsingCoil;
            ClipMotions = clipMotions;
        }

        public bool ContainsActor(UIActor actor)
        {
            foreach (UIClipMotion clipMotion in ClipMotions)
                if (clipMotion.TargetActor == actor)
                    return true;

            return false;
        }

        public void RemoveActor(UIActor removedActor)
        {
            foreach (UIClipMotion clipMotion in ClipMotions)
            {
                if (clipMotion.TargetActor == removedActor)
                    clipMotion.SetTargetActor(null);
            }
        }

        public void SetFolder(ISceneOutlinerFolder folder)
        {
            CurrentFolder = folder;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Sets the clip as selected for export. Selected clips are displayed in the Export Panel.
        /// Only clips can be Selected for Export. So for example: Actors, Characters and Rigs cannot be selected.
        /// </summary>
        public void SetIsSelectedForExport(bool isSelected)
        {
            IsSelectedForExport = isSelected;
            RaiseOnValueUpdated();
            onSelectedForExportChanged?.Invoke(this, isSelected);
        }

        public void ToggleIsSelectedForExport()
        {
            SetIsSelectedForExport(!IsSelectedForExport);
        }

        public void SetIsClipActive(bool isClipActive)
        {
            IsActiveClip = isClipActive;
            RaiseOnValueUpdated();
        }

        public override string GetInfoText()
        {
            string retString = "";
            if (IsActiveClip)
                retString += "<b>Opened in Clip View</b>\n";
            retString += $"Duration: <b>{UiUtilities.SingularPluralCountText((float)Math.Round(Duration, 2), "second")}</b>";

            if (IsRecordedUsingCoil)
                retString += "\nRecorded with <b>Coil Pro</b>";

            retString += "\n<b>Actors in clip</b>";
            foreach(UIClipMotion uiClipMotion in ClipMotions)
                retString += $"\v• {uiClipMotion.GetTargetActorName()}";
            
            return retString;
        }
    }
}
