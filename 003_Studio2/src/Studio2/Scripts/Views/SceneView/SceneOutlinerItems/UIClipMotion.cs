/*
 * Describes one actor's motion inside a clip: its play range, the time bounds of its layers and
 * the actor it targets. UIClip clears the target through SetTargetActor when that actor is
 * removed.
 */
using System;
using Entities.Helper;
using EntityTypes;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UIClipMotion
    {
        public string Name { get; }
        public Guid Guid { get; }
        public UIActor TargetActor { get; private set; }

        public bool HasTargetActor => TargetActor != null;
        public TimeRangeLong PlayRange { get; private set; }
        public TimeLong LayersMinTime { get; private set; }
        public TimeLong LayersMaxTime { get; private set; }

        public UIClipMotion(string name, Guid guid, UIActor targetActor, TimeRangeLong playRange, TimeLong layersMinTime, TimeLong layersMaxTime)
        {
            Name = name;
            Guid = guid;
            PlayRange = playRange;
            LayersMinTime = layersMinTime;
            LayersMaxTime = layersMaxTime;
            SetTargetActor(targetActor);
        }

        public void SetTargetActor(UIActor actor)
        {
            TargetActor = actor;
        }

        public string GetTargetActorName()
        {
            // With no target, returns an italic placeholder that names the motion. For example, a
            // motion named Walk yields Actor missing from Walk, so UIClip's actor list still shows
            // a line for it.
            if (!HasTargetActor)
                return $"<i>Actor missing from {Name}</i>";
            return TargetActor.Name;
        }
    }
}
