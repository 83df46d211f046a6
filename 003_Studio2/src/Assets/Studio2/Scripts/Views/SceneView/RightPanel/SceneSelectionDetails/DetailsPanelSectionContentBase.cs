using System;
using Studio2.Scripts.InfoContent;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    /// <summary>
    /// A collapsible section of the selection details panel: it refreshes itself for the selection in <see cref="UpdateContent"/>
    /// and tells whether it has anything to show, also while recording. While enabled, it refreshes whenever the selected
    /// scene item or the active clip changes.
    /// </summary>
    public abstract class DetailsPanelSectionContentBase : SerializedPropertyBase
    {
        public abstract CollapsibleSections CollapsibleSection { get; }

        public abstract OnboardingSection OnboardingSection { get; }

        public abstract bool ShowDuringRecording { get; }

        public abstract bool HasContent { get; }

        public abstract void UpdateContent();

        private void OnEnable()
        {
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectionChanged;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onSelectionChanged;
        }

        private void OnDisable()
        {
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectionChanged;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onSelectionChanged;
        }

        private void ScenePresenter_onSelectionChanged(object sender, EventArgs e)
        {
            UpdateContent();
        }
    }
}
