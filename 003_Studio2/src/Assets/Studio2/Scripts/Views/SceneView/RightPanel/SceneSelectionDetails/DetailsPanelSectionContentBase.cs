using Studio2.Scripts.InfoContent;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    /// <summary>
    /// A collapsible section of the selection details panel: it refreshes itself for the selection in <see cref="UpdateContent"/>
    /// and tells whether it has anything to show, also while recording.
    /// </summary>
    public abstract class DetailsPanelSectionContentBase : SerializedPropertyBase
    {
        public abstract CollapsibleSections CollapsibleSection { get; }

        public abstract OnboardingSection OnboardingSection { get; }

        public abstract bool ShowDuringRecording { get; }

        public abstract bool HasContent { get; }

        public abstract void UpdateContent();
    }
}
