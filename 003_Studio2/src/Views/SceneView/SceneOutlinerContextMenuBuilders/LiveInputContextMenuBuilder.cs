/*
 * Builds a live input's menu: rename, a submenu that pairs the input with an actor of the scene,
 * and an unpair entry while it is paired. Pair options cover every world entity with a
 * NewtonComponent, except the actor already paired. Each option awaits the presenter's pairing
 * call with the live input component taken from the live action.
 */
using System.Collections.Generic;
using System.Linq;
using DeviceLibrary.Interfaces;
using Entities.Abstractions.Generics;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders
{
    /// <summary>Menu of a live input (suit, glove, face): rename the device, pair it with an actor of the scene, unpair it.</summary>
    public class LiveInputContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly IWiFiDevice _device;
        private readonly BaseLiveAction _liveAction;
        private readonly UILiveInput _uiLiveInput;

        public LiveInputContextMenuBuilder(IWiFiDevice device, BaseLiveAction liveAction, UILiveInput uiLiveInput, IStudioScene activeScene,
            IStudioMixPanelTrackingManager mixPanelTrackingManager) : base(activeScene)
        {
            _device = device;
            _liveAction = liveAction;
            _uiLiveInput = uiLiveInput;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            var result = new List<IContextMenuItem>
            {
                new ContextMenuItem("Rename", _uiLiveInput.RaiseOnStartRenameRequested, _device != null && _uiLiveInput.CanBeRenamed, iconName_: "rename")
            };

            // This may be null; then the pair submenu below is disabled even when actors exist.
            BaseLiveInputComponent liveInput = _liveAction.GetLiveInputComponent<BaseLiveInputComponent>();
            var pairOptions = new EventList<IContextMenuItem>();
            // All world entities are scanned, not only roots, so actors nested under other
            // entities are offered as well.
            foreach (NewtonComponent actor in ActiveScene.world.entities.Select(x => x.GetComponent<NewtonComponent>()).Where(x => x != null))
            {
                // The paired actor's Guid is compared with the candidate's root Guid, so the actor
                // this input already drives is left out.
                if (_uiLiveInput.PairedActor?.Guid == actor.entity.root.guid)
                    continue;
                // Options are labelled with the root entity's name, not the name of the entity
                // that holds the component.
                pairOptions.Add(new ContextMenuItem(actor.entity.root.name,
                    async () => await ScenePresenter.instance.PairLiveInputWithActor(actor, liveInput)));
            }
            // Disabled when there is no live input component or no actor to offer, e.g. a scene
            // whose only actor is already paired.
            result.Add(new ContextMenuItem("Pair with actor", null, liveInput != null && pairOptions.Count > 0, pairOptions));

            if (_uiLiveInput.HasPairedActor)
            {
                // The paired actor is resolved by Guid and then by a NewtonComponent in its
                // children; if either step yields nothing, the unpair entry is disabled.
                var pairedActor = ActiveScene.world.GetEntityByGuid(_uiLiveInput.PairedActor.Guid)?.GetComponentInChildren<NewtonComponent>();
                // Unpairing passes the input's device type along with the resolved actor
                // component.
                result.Add(new ContextMenuItem("Unpair from " + _uiLiveInput.PairedActor.Name,
                    () => ScenePresenter.instance.UnpairInputDeviceFromActorOfType(_uiLiveInput.DeviceType, pairedActor), pairedActor != null));
            }

            return result;
        }
    }
}
