/*
 * Feeds StudioRuntimeTask items into a floating progress panel. Each ProgressEntry shows its
 * task's title and progress. It subscribes to the task's progress event on start, so every
 * progress report triggers a view refresh, and it detaches on destroy. ProgressPanel only supplies
 * its panel identity.
 */
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Views.ProgressorView.UI
{
    using System;
    using StudioRuntimes;

    public class ProgressEntry : DataViewEntryWithProperty<StudioRuntimeTask>
    {
        protected override string ViewName => Title;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            value.onProgressChanged += Value_onProgressChanged;
        }

        private void Value_onProgressChanged(object sender, float progress)
        {
            RaiseOnValueChanged();
        }

        public float Progress => value.progress;
        public string Title => value.title;

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            // Guarded so that destroying an entry that has no task bound does not throw.
            if (value != null)
            {
                value.onProgressChanged -= Value_onProgressChanged;
            }
        }
    }

    public class ProgressPanel : FloatingPanel
    {
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.PROGRESS_PANEL;
    }
}
