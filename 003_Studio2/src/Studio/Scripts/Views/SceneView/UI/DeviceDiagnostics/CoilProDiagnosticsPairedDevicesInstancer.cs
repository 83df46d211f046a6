/*
 * Holds the list entries for paired devices and refreshes every entry's coil status, quality and
 * change notification in one pass.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class CoilProDiagnosticsPairedDevicesInstancer : SelectListEntryGenericInstancer<CoilProDiagnosticsPairedDeviceEntry>
    {
        public void UpdateAllEntriesCoilData()
        {
            foreach (CoilProDiagnosticsPairedDeviceEntry entry in entries)
            {
                entry.UpdateUIValues();
            }
        }
    }
}
