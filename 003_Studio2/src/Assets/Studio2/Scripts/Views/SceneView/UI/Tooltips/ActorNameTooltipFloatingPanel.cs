using Entities;
using Entities.Components;
using Entities.Helper;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Tooltips
{
    /// <summary>The name tag over the selected actor in the 3D view, in the actor's colour; hidden when no actor is selected.</summary>
    public class ActorNameTooltipFloatingPanel : FloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.ACTOR_NAME_TOOLTIP_PANEL;

        public string ActorName { get; private set; }

        public Color ActorColor { get; private set; }

        public void OnNewEntitySelected(Entity entity)
        {
            if (entity == null || !entity.TryGetComponent(out ActorProfileComponent actorProfile))
            {
                CloseFloatingPanel();
                return;
            }

            ActorName = entity.name;
            ActorColor = EntityHelper.ConvertToUnity(actorProfile.color);
            RaiseOnValueChanged();
            OpenFloatingPanel();
        }
    }
}
