/*
 * Keeps each export clip row's displayed values in step with its clip. Each entry's clip is
 * subscribed to when the entry is created and unsubscribed when it is destroyed, so an update
 * raised by a clip refreshes only the row bound to it.
 */
using System;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS;
using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.ExporterView.UI
{
    public class ExportClipsManager : EntryGenericInstancer<ExportClipEntry>
    {
        protected override void OnEntryToBeCreated(ExportClipEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            entry.value.onValueUpdated += Value_onValueUpdated;
        }

        protected override void OnEntryToBeDestroyed(ExportClipEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);

            entry.value.onValueUpdated -= Value_onValueUpdated;
        }

        void Value_onValueUpdated(object sender, EventArgs e)
        {
            var modifiedEntry = sender as UIClip;

            foreach (var entry in entries)
            {
                // Matching is by reference, and the loop stops at the first entry holding the
                // updated clip.
                if (entry.value == modifiedEntry)
                {
                    entry.RefreshUiValues();
                    return;
                }
            }
        }
    }
}
