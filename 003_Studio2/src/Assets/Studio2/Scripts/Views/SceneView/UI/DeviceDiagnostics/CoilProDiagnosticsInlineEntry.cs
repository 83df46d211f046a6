/*
 * Inline coil diagnostics entry whose smartglove list comes from one of three sources: a pair of
 * playback hand entities, a selected actor, or a selected live action. Each Set...AndInitialize
 * method stores its source and then calls the base Initialize. Setting one source does not clear
 * the others, so GetConnectedSmartgloves picks by a fixed order. ResetDiagnosticData clears all
 * three sources.
 */
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsInlineEntry : CoilProDiagnosticsEntryBase
    {
        private NewtonComponent _selectedNewton;
        private BaseLiveAction _selectedLiveAction;

        public void SetActorAndInitialize(NewtonComponent newtonComponent, CoilProComponent coilProComponent)
        {
            _selectedNewton = newtonComponent;
            Initialize(coilProComponent);
        }

        public void SetLiveActionAndInitialize(BaseLiveAction liveAction, CoilProComponent coilProComponent)
        {
            _selectedLiveAction = liveAction;
            Initialize(coilProComponent);
        }

        public void SetPlaybackEntityAndInitialize(Entity coilEntity, Entity leftHandEntity, Entity rightHandEntity)
        {
            // Throws MissingComponentException before any hand entity is stored when the coil
            // entity has no CoilProComponent.
            if (!coilEntity.TryGetComponent<CoilProComponent>(out var coilProComponent))
            {
                throw new MissingComponentException($"No {typeof(CoilProComponent)} found in {coilEntity.name}");
            }
            LeftHandPlaybackEntity = leftHandEntity ?? throw new ArgumentNullException(nameof(leftHandEntity));
            RightHandPlaybackEntity = rightHandEntity ?? throw new ArgumentNullException(nameof(rightHandEntity));

            // Runs last, so the hand entities are already stored when the base initializes.
            Initialize(coilProComponent);
        }

        public override void ResetDiagnosticData()
        {
            base.ResetDiagnosticData();

            // Clears every source so a reused entry does not keep a stale actor, live action or
            // hand pair.
            _selectedNewton = null;
            _selectedLiveAction = null;
            LeftHandPlaybackEntity = null;
            RightHandPlaybackEntity = null;
        }

        protected override List<SmartglovesComponent> GetConnectedSmartgloves()
        {
            var connectedSmartgloves = new List<SmartglovesComponent>();
            // Priority order: playback hands first, then the selected actor, then the live action;
            // the first match wins.
            if (HasPlaybackEntities)
            {
                connectedSmartgloves.Add(LeftHandPlaybackEntity.GetComponent<SmartglovesComponent>());
                connectedSmartgloves.Add(RightHandPlaybackEntity.GetComponent<SmartglovesComponent>());
            }
            else if (_selectedNewton != null)
            {
                // Filters the world's coil-connected smartgloves by the selected actor.
                connectedSmartgloves.AddRange(_selectedNewton.entity.world.GetCoilConnectedSmartgloves(_selectedNewton, false, false, false, false));
            }
            else if (_selectedLiveAction != null)
            {
                var liveInput = _selectedLiveAction.GetLiveInputComponent<SmartglovesComponent>();
                // Adds the live action's glove only when a coil is assigned to it; the coil itself
                // is discarded.
                if (liveInput.TryGetAssignedCoilPro(out _))
                {
                    connectedSmartgloves.Add(liveInput);
                }
            }

            // When no source is set, the result is an empty list.
            return connectedSmartgloves;
        }
    }
}
