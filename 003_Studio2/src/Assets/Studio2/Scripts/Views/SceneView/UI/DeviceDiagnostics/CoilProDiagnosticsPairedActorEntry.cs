/*
 * Row for one actor paired with a coil. On start it collects the smartgloves connected through
 * that actor and binds them to a nested device instancer. UpdateUIValues passes the refresh down
 * to those device rows.
 */
using EntityTypes.Enums;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Extensions;
using Entities.Helper;
using Studio2.Scripts.Models;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsPairedActorEntry : SelectedListDataViewEntryWithProperty<NewtonComponent>
    {
        [SerializeField] private CoilProDiagnosticsPairedDevicesInstancer _pairedDevicesInstancer;

        private readonly EventList<SmartglovesComponent> _connectedInputDevices = new();

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            // Cleared before refilling, because the instancer stays bound to this same list
            // instance.
            _connectedInputDevices.Clear();
            _connectedInputDevices.AddRange(value.entity.world.GetCoilConnectedSmartgloves(value, false, false, false, false));
            _pairedDevicesInstancer.SetDataSource(_connectedInputDevices);

            RaiseOnValueChanged();
        }

        public void UpdateUIValues() => _pairedDevicesInstancer.UpdateAllEntriesCoilData();

        public override string displayName => value.entity.name;
        /// <summary>
        /// Every actor row shows the same icon, the configured one for the Actor scene element
        /// type.
        /// </summary>
        public Sprite EntityIcon => StudioIconManager.Config.SceneEntryTypes[SceneElementType.Actor];
    }
}
