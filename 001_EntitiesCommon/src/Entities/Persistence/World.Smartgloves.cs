using System.Collections.Generic;
using System.Linq;
using Entities.Animation.Actions.LiveActions;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;

namespace Entities.Persistence
{
    public partial class World
    {
        /// <summary>
        /// The Smartgloves that track in a Coil Pro's field: those paired to <paramref name="newton"/>, or with
        /// <paramref name="sceneWide"/> those of every live action in the scene. <paramref name="connectedOnly"/> keeps the gloves
        /// whose Coil Pro is live, <paramref name="pairedOnly"/> those paired to an actor, and <paramref name="includeUnassigned"/>
        /// adds the gloves no Coil Pro is assigned to.
        /// </summary>
        public List<SmartglovesComponent> GetCoilConnectedSmartgloves(NewtonComponent newton, bool connectedOnly, bool pairedOnly,
            bool includeUnassigned, bool sceneWide)
        {
            var liveActions = sceneWide ? animation.sceneLiveActions : newton?.GetPairedLiveActions() ?? Enumerable.Empty<BaseLiveAction>();
            return liveActions
                .Where(a => !pairedOnly || a.pairedTarget != null)
                .Select(a => (glove: a.GetLiveInputComponent<SmartglovesComponent>(), actor: a.pairedTarget?.GetComponent<NewtonComponent>()))
                .Where(g => g.glove != null && (g.glove.TryGetAssignedCoilPro(out var coilPro)
                    ? !connectedOnly || g.actor != null && CoilProHelper.IsCoilProConnected(g.actor, out var live) && live == coilPro
                    : includeUnassigned))
                .Select(g => g.glove)
                .Distinct()
                .ToList();
        }
    }
}
