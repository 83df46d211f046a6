/*
 * Represents a live input device in the scene outliner, together with an optional paired actor, an
 * optional attached coil device and its rename state. Each mutator changes state and then raises
 * the base value-updated notification so views can refresh. Coil attachment is kept two-sided: the
 * coil's AffectedInputDevices collection is updated alongside AttachedCoil. Secondary selections
 * and info text are built from the paired actor and the coil.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using DeviceLibrary;
using Entities.Extensions;
using EntityTypes.Enums;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UILiveInput : UIInputDeviceBase
    {
        public event EventHandler<bool> onCanBeRenamedUpdated;

        public UIActor PairedActor { get; private set; }
        public UICoilDevice AttachedCoil { get; private set; }
        public bool HasPairedActor => PairedActor != null;
        public bool HasAttachedCoilPro => AttachedCoil != null;
        public bool HasAttachedCoilProSignal { get; private set; }
        public bool IsSavingNewName { get; private set; }
        public bool CanBeRenamed { get; private set; }
        public string UserDefinedName { get; private set; }

        public DragAndDropSenderInitializationArgs SenderInitializationArgs { get; }

        public UILiveInput(string name, Guid guid, InputDevices inputDevice, DragAndDropSenderInitializationArgs senderInitializationArgs) : base(name, guid,
            SceneElementType.LiveInput, inputDevice)
        {
            SenderInitializationArgs = senderInitializationArgs;
            // Only the right-hand sender type changes DeviceType; any other sender type keeps
            // whatever the base constructor set.
            if (senderInitializationArgs.senderTypes == DragAndDropObjectType.INPUT_DEVICE_HAND_RIGHT)
                DeviceType = InputDeviceTypes.SmartgloveRight;   // the glove model does not tell the hand, the live input does
        }

        /// <summary>
        /// Listeners of onCanBeRenamedUpdated are notified before the general value update.
        /// </summary>
        public void SetCanBeRenamed(bool canBeRenamed, string userDefinedName)
        {
            CanBeRenamed = canBeRenamed;
            UserDefinedName = userDefinedName;
            onCanBeRenamedUpdated?.Invoke(this, canBeRenamed);
            RaiseOnValueUpdated();
        }

        public void PairActor(UIActor entity)
        {
            PairedActor = entity;
            RaiseOnValueUpdated();
        }

        public void UnpairActor()
        {
            PairedActor = null;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Passing the coil that is already attached returns early, so the coil's collection gets
        /// no duplicate entry and no update fires. The previous coil drops this input first, so the
        /// input sits in at most one coil's collection.
        /// </summary>
        public void AttachCoil(UICoilDevice coil)
        {
            if (AttachedCoil == coil) return;
            AttachedCoil?.AffectedInputDevices.Remove(this);
            AttachedCoil = coil;
            AttachedCoil.AffectedInputDevices.Add(this);
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// Does nothing when no coil is attached.
        /// </summary>
        public void DetachCoil()
        {
            if (AttachedCoil == null) return;
            AttachedCoil.AffectedInputDevices.Remove(this);
            AttachedCoil = null;
            RaiseOnValueUpdated();
        }

        public void SetHasCoilSignal(bool hasSignal)
        {
            HasAttachedCoilProSignal = hasSignal;
            RaiseOnValueUpdated();
        }

        /// <summary>
        /// The name changes only when isSaving is true; clearing the flag keeps the current name,
        /// and no value update is raised here.
        /// </summary>
        public void SetSavingName(bool isSaving, string newName = "")
        {
            IsSavingNewName = isSaving;
            if (isSaving)
            {
                SetName(newName);
            }
        }

        /// <summary>
        /// The rename field starts from UserDefinedName, not from the displayed name.
        /// </summary>
        public override string GetRenameInitialValue()
        {
            return UserDefinedName;
        }

        /// <summary>
        /// Adds the paired actor and the coil to the base set, so they are selected together with
        /// this input.
        /// </summary>
        public override HashSet<ISceneOutlinerItem> GetSecondarySelections()
        {
            var baseSelections = base.GetSecondarySelections();
            if (HasPairedActor) baseSelections.Add(PairedActor);
            if (HasAttachedCoilPro) baseSelections.Add(AttachedCoil);
            return baseSelections;
        }

        /// <summary>
        /// A description "Glove" with paired actor "A1" and a coil without signal gives
        /// "Glove\nPaired to &lt;b&gt;A1&lt;/b&gt;\nAttached to disconnected Coil Pro". A null
        /// description becomes empty, so the text then starts with a newline.
        /// </summary>
        public override string GetInfoText()
        {
            string returnText = InputDevice.GetDescription() ?? "";

            if (HasPairedActor)
            {
                returnText += $"\nPaired to <b>{PairedActor.Name}</b>";
            }

            if (HasAttachedCoilPro)
            {
                returnText += $"\nAttached to {(HasAttachedCoilProSignal ? "connected" : "disconnected")} Coil Pro";
            }
            
            return returnText;
        }
    }
}
