/*
 * Diagnostics entry for one coil device that keeps a live list of the actors attached to it and
 * hands that list to a child instancer, which shows one paired-actor row per actor. Awake binds
 * the instancer to the list, so the list is later refilled in place. SetCoilAndInitialize
 * initializes the base with the coil, refills the list and notifies the view. UpdateUIValues
 * refreshes the base values first and then every actor row.
 */
using Assets.Studio2.Scripts.Managers;
using DeviceLibrary;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsEntry : CoilProDiagnosticsEntryBase
    {
        [SerializeField] private CoilProDiagnosticsPairedActorsInstancer _pairedActorsInstancer;

        /// <summary>
        /// The instancer keeps this exact instance after Awake, so it is always cleared and
        /// refilled, never replaced.
        /// </summary>
        private readonly EventList<NewtonComponent> _connectedActors = new();

        protected override void Awake()
        {
            base.Awake();

            _logger = _logger.ForContext<CoilProDiagnosticsEntry>().WithUnityContext(this);
            _pairedActorsInstancer.SetDataSource(_connectedActors);
        }

        public void SetCoilAndInitialize(CoilProComponent coilProComponent)
        {
            Initialize(coilProComponent);

            // Clearing first keeps actors from a previously set coil from building up when the
            // entry is reused.
            _connectedActors.Clear();
            _connectedActors.AddRange(coilProComponent.GetCoilProAttachedActors(false));
            
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Passes null as the actor argument, unlike the per-actor lookups, which pass a specific
        /// actor.
        /// </summary>
        protected override List<SmartglovesComponent> GetConnectedSmartgloves()
            => _coilProComponent.entity.world.GetCoilConnectedSmartgloves(null, false, true, false, true);

        protected override void UpdateUIValues()
        {
            base.UpdateUIValues();
            _pairedActorsInstancer.UpdateAllEntriesCoilData();
        }

        public override void ResetDiagnosticData()
        {
            base.ResetDiagnosticData();

            // Empties the actor rows and notifies the view.
            _connectedActors.Clear();
            RaiseOnValueChanged();
        }
    }
}
