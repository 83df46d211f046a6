/*
 * Instancer for paired-actor rows. UpdateAllEntriesCoilData walks the current entries and has each
 * one refresh its nested device rows.
 */
using Entities.Components;
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsPairedActorsInstancer : SelectListEntryGenericInstancer<CoilProDiagnosticsPairedActorEntry>
    {
        public void UpdateAllEntriesCoilData()
        {
            foreach (var entry in entries)
            {
                entry.UpdateUIValues();
            }
        }
    }
}
