/*
 * Shows one entity component as a row in the details view. On start it hands its property list to
 * the component manager. A HumanoidComponent gets its own panel and skips method and property
 * collection, while any other component has its exposed methods and properties gathered.
 * UpdateActiveScene passes the scene on to the humanoid panel, each method and the manager, and
 * ToggleExpand records the expanded state and notifies listeners.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.ExposedDetails;
using Entities.ExposedDetails.Methods;
using Entities.ExposedDetails.NodeDetails;
using Entities.ExposedDetails.RootContainers;
using StudioRuntimes;
using Studio2.Scripts.Models.Sources;
using Studio2.Scripts.Views.DetailsView;
using Studio2.Scripts.Views.DetailsView.Cells;
using Studio2.Scripts.Views.DetailsView.UI.HumanoidComponent;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Studio2.Scripts.DetailsView.UI
{
    public class DetailsEntityComponentViewEntry : DataViewEntryWithProperty<EntityComponent>
    {
        [SerializeField] private HumanoidComponentPanel humanoidComponentPrefab;

        [SerializeField] private Transform humanoidComponentContainer;

        [SerializeField] private StudioComponentManager studioComponentManager;
        
        /// <summary>
        /// This is the list the component manager displays, and it is filled only once, in
        /// OnEntryStart.
        /// </summary>
        private readonly EventList<BaseExposedDetail> properties = new EventList<BaseExposedDetail>();
        public readonly EventList<ComponentMethod> ComponentMethods = new EventList<ComponentMethod>();

        /// <summary>
        /// Fired with the component on every expand or collapse.
        /// </summary>
        public event EventHandler<EntityComponent> onComponentSelected;
        
        private IStudioScene activeScene;

        protected override string ViewName => value.FriendlyName;

        private HumanoidComponentPanel humanoidComponentPanel;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            studioComponentManager.SetDataSource(properties);
            // The early return leaves ComponentMethods and properties empty for humanoids, and
            // their panel only gets data later through UpdateActiveScene.
            if (value is HumanoidComponent)
            {
                humanoidComponentPanel = Object.Instantiate(humanoidComponentPrefab, humanoidComponentContainer);
                return;
            }

            var methods = ExposedMethodFactory.GetMethods(value);
            foreach (var method in methods)
            {
                ComponentMethods.Add(new ComponentMethod(method));
            }
            
            // Properties are collected only when the owning entity has at least one component, and
            // the entity's own world is used here rather than the active scene.
            if (value.entity.components.Count > 0)
            {
                ExposedComponent componentExposed = ExposedPropertyFactory.GetProperties(value, value.entity.world);
                properties.AddRange(componentExposed.exposedDetails);
            }
        }

        public void UpdateActiveScene(IStudioScene studioScene)
        {
            activeScene = studioScene;
            // This relies on OnEntryStart having created humanoidComponentPanel. With a null scene
            // the panel is left as it was, but the methods and the manager still receive null.
            if (value is HumanoidComponent humanoidComponent && activeScene != null)
            {
                ExposedComponent componentExposed = ExposedPropertyFactory.GetProperties(humanoidComponent, activeScene.world);
                humanoidComponentPanel.SetData(componentExposed);
            }

            foreach (ComponentMethod method in ComponentMethods)
            {
                method.UpdateActiveScene(activeScene);
            }

            studioComponentManager.UpdateActiveScene(activeScene);
        }

        public void UpdateValues(string path)
        {
            studioComponentManager.UpdateChildrenValues(path);
        }

        public void RemoveComponentFromEntity()
        {
            ScenePresenter.instance.RequestRemoveEntityComponent(value);
        }

        /// <summary>
        /// This is an exact type comparison, whereas OnEntryStart uses "is", which also matches
        /// subclasses.
        /// </summary>
        public bool IsHumanoidComponent => value.GetType() == typeof(HumanoidComponent);
        public bool IsExpanded { get; private set; }
        public string Name => value.FriendlyName;

        public void ToggleExpand()
        {
            ToggleExpand(!IsExpanded);
        }

        /// <summary>
        /// The event and the value-changed notification fire on every call, even when expand equals
        /// the current state.
        /// </summary>
        public void ToggleExpand(bool expand)
        {
            IsExpanded = expand;
            onComponentSelected?.Invoke(this, value);
            RaiseOnValueChanged();
        }
    }
}
