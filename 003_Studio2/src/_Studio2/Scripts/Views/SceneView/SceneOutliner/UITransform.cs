/*
 * UITransform holds the position, rotation and scale handles of one outliner entity in a
 * dictionary keyed by TransformType. It raises one event when a handle object is replaced and
 * another when callers report that values changed in place. The file also defines the
 * event-argument classes the outliner passes for rename, selection, live-input pairing and
 * retargeting requests. These classes only carry the values given to their constructors.
 */
using System;
using System.Collections.Generic;
using EntityTypes.Enums;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UITransform
    {
        public event EventHandler onTransformValuesUpdated;
        public event EventHandler<TransformType> onTransformHandleSet;

        /// <summary>
        /// Seeded with all three types, so the Position, Rotation and Scale getters always find an
        /// entry. A TransformType outside these three makes SetHandle throw KeyNotFoundException on
        /// its first lookup.
        /// </summary>
        public readonly Dictionary<TransformType, UIEntityTransform> TransformHandles =
            new Dictionary<TransformType, UIEntityTransform>
            {
                { TransformType.Position, new UIEntityTransform() },
                { TransformType.Rotation, new UIEntityTransform() },
                { TransformType.Scale, new UIEntityTransform() },
            };

        public UIEntityTransform Position => TransformHandles[TransformType.Position];
        public UIEntityTransform Rotation => TransformHandles[TransformType.Rotation];
        public UIEntityTransform Scale => TransformHandles[TransformType.Scale];

        public void SetHandle(TransformType type, UIEntityTransform handle)
        {
            // The comparison uses UIEntityTransform.Equals. Passing a handle equal to the current
            // one returns early without raising onTransformHandleSet.
            if (TransformHandles[type].Equals( handle)) return;
            TransformHandles[type] = handle;
            onTransformHandleSet?.Invoke(this, type);
        }

        /// <summary>
        /// For callers that changed handle values in place. Replacing a handle object goes through
        /// SetHandle and its own event instead.
        /// </summary>
        public void OnTransformValuesUpdated()
        {
            onTransformValuesUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears the values of the current handle objects in place and raises neither event;
        /// callers call OnTransformValuesUpdated if listeners must know.
        /// </summary>
        public void ClearAll()
        {
            Position.ClearAllValues();
            Rotation.ClearAllValues();
            Scale.ClearAllValues();
        }
    }

    public class RenameEntryArgs : EventArgs
    {
        public ISceneOutlinerItem Entry;
        public string NewName;

        public RenameEntryArgs(ISceneOutlinerItem entry, string newName)
        {
            Entry = entry;
            NewName = newName;
        }
    }

    public class SelectEntryArgs : EventArgs
    {
        public ISceneOutlinerItem Entry;
        public bool Selected;

        public SelectEntryArgs(ISceneOutlinerItem entry, bool selected)
        {
            Entry = entry;
            Selected = selected;
        }
    }

    public class LiveInputPairArgs : EventArgs
    {
        public UILiveInput LiveInput;
        public UIActor Actor;
        public bool PairToDevice;

        public LiveInputPairArgs(UILiveInput liveInput, UIActor actor, bool pairToDevice)
        {
            LiveInput = liveInput;
            Actor = actor;
            PairToDevice = pairToDevice;
        }
    }

    public class RetargetingArgs : EventArgs
    {
        public UIActor Actor;
        public UICharacter Character;
        public bool IsRetargetingRequest;

        public RetargetingArgs(UIActor actor, UICharacter character, bool isRetargetingRequest)
        {
            Actor = actor;
            Character = character;
            IsRetargetingRequest = isRetargetingRequest;
        }
    }
}
