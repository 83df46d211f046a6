/*
 * Makes the details panel follow the selection in ScenePresenter. A linked list of components goes
 * to the right-hand panel manager in Awake. On each selection change the list is linked to the new
 * entity's components, or cleared when there is none, Name is updated, and listeners are notified.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Components;
using Studio2.Scripts._Investigation;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.DetailsView.Cells;
using Studio2.Scripts.Views.DetailsView.UI;
using Studio2.Scripts.Views.DetailsView.UI.HumanoidComponent;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.DetailsView.UI
{
    public class EntityDetailsPanel:SerializedPropertyBase
    {
        /// <summary>
        /// One list instance is given to the manager and kept for the panel's lifetime, and only
        /// its link changes, so the manager never needs its data source reset.
        /// </summary>
        private readonly LinkedEventList<EntityComponent> _dataSourceComponent= new LinkedEventList<EntityComponent>();
        
        /// <summary>
        /// The name of the component.
        /// </summary>
        public string Name { get; private set; } = "Not Selected";
        
        [SerializeField] private SceneRightDetailsPanelManager sceneRightDetailsPanelManager;
        
        protected override void Awake()
        {
            base.Awake();
            sceneRightDetailsPanelManager.SetDataSource(_dataSourceComponent);
            // ScenePresenter.instance must already exist when Awake runs.
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
        }

        protected void OnDestroy()
        {
            // Unsubscribing stops the presenter from calling into this panel after it is
            // destroyed.
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
        }

        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            // The entity is checked for null, but the name is read from NewSelectedItem.
            if (e.NewSelectedEntity != null)
            {
                Name = e.NewSelectedItem.Name;
                _dataSourceComponent.LinkTo(e.NewSelectedEntity.components);
            }
            else
            {
                Name = "No entity selected";
                _dataSourceComponent.UnLinkAndClear();
            }
            RaiseOnValueChanged();
        }
    }
}
