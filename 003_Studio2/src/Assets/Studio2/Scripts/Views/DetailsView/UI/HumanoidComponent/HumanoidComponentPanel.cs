/*
 * Details panel for one humanoid component: it shows the component's status text, colour and icon,
 * lists the mapping entries for the body part clicked in the visual panel, and saves or loads
 * bone-map presets through floating panels. SetData must run before status updates or bone clicks
 * work, since both read the component and its exposed wrapper stored there. boneList is given to
 * studioComponentManager once in Awake and later refilled in place, so that manager shows whatever
 * body part was clicked last.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.HumanoidMappingStoring;
using Entities;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Character.Humanoid;
using Entities.Components;
using Entities.ExposedDetails;
using Entities.ExposedDetails.DetailContainers;
using Entities.ExposedDetails.RootContainers;
using Entities.Helper;
using EntityTypes.Animation;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using System;
using UnityEngine;

namespace Studio2.Scripts.Views.DetailsView.UI.HumanoidComponent
{
    public class HumanoidComponentPanel : SerializedPropertyBase
    {
        private Entities.Components.HumanoidComponent humanoidComponent;
        [SerializeField] private CharacterizationPanel visualPanel;
        [SerializeField] private StudioComponentManager studioComponentManager;

        /// <summary>
        /// Refilled on every bone click and never replaced, because studioComponentManager keeps
        /// this same instance as its data source.
        /// </summary>
        public readonly EventList<BaseExposedDetail> boneList = new EventList<BaseExposedDetail>();
        public string StatusText = "Test Status";
        private ExposedComponent exposedHumanoidComponent;
        public Entities.Components.HumanoidComponent.Status HumanoidStatusParameter;

        protected override void Awake()
        {
            base.Awake();
            studioComponentManager.SetDataSource(boneList);
            visualPanel.onBoneSelect += VisualPanel_onBoneSelect;
        }

        private void OnDestroy()
        {
            visualPanel.onBoneSelect -= VisualPanel_onBoneSelect;
            if (humanoidComponent != null)
            {
                humanoidComponent.onStatusChanged -= HumanoidComponent_onStatusChanged;
            }
        }

        /// <summary>
        /// The component is obtained with an 'as' cast, so an exposed component that is not a
        /// humanoid component yields null here and the next line fails.
        /// </summary>
        public void SetData(ExposedComponent exposedComponent)
        {
            humanoidComponent = exposedComponent.component as Entities.Components.HumanoidComponent;
            humanoidComponent.onStatusChanged += HumanoidComponent_onStatusChanged;
            exposedHumanoidComponent = exposedComponent;
            UpdateStatus(humanoidComponent);
        }

        private void HumanoidComponent_onStatusChanged(object sender, EventArgs e)
        {
            UpdateStatus(humanoidComponent);
        }

        /// <summary>
        /// Reads from the stored humanoidComponent, then refreshes the per-bone status display in
        /// the visual panel before raising the change.
        /// </summary>
        private void UpdateStatus(Entities.Components.HumanoidComponent component)
        {
            StatusText = humanoidComponent.statusText;
            HumanoidStatusParameter = humanoidComponent.status;
            visualPanel.UpdateBonesStatus(humanoidComponent);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The colour and icon are looked up in config dictionaries keyed by the last status copied
        /// in UpdateStatus.
        /// </summary>
        public Color StatusTextColor
        {
            get
            {
                return StudioUIManager.config.HumanoidStatusColors[HumanoidStatusParameter];
            }
        }

        public Texture2D statusIcon
        {
            get
            {
                return StudioUIManager.config.HumanoidStatusIcons[HumanoidStatusParameter];
            }
        }

        /// <summary>
        /// One close handler is added per open and the handler removes itself, so repeated opens do
        /// not stack subscriptions.
        /// </summary>
        public void OpenSavePanel()
        {
            var panel = FloatingPanel.Get<HumanoidMappingStoringSaveFloatingPanel>(FloatingPanelIdentity.HUMANOID_MAPPING_SAVE_PANEL);
            panel.OpenFloatingPanel();
            panel.onPanelClose += HumanoidMappingStoringSaveFloatingPanel_onPanelClose;
        }

        /// <summary>
        /// An empty or whitespace preset name means nothing is saved; otherwise the current bone
        /// references become a new map stored under that name.
        /// </summary>
        private void HumanoidMappingStoringSaveFloatingPanel_onPanelClose(object sender, EventArgs e)
        {
            var panel = sender as HumanoidMappingStoringSaveFloatingPanel;
            panel.onPanelClose -= HumanoidMappingStoringSaveFloatingPanel_onPanelClose;
            if (string.IsNullOrWhiteSpace(panel.SelectedPresetName)) return;
            var currentMap = humanoidComponent.CreateNewMapFromReferences();
            StudioRuntimeUnity.CreateHumanoidMapPreset(panel.SelectedPresetName, currentMap);
        }

        public void OpenLoadPanel()
        {
            var panel = FloatingPanel.Get<HumanoidMappingStoringLoadFloatingPanel>(FloatingPanelIdentity.HUMANOID_MAPPING_LOAD_PANEL);
            panel.OpenFloatingPanel();
            panel.onPanelClose += HumanoidMappingStoringLoadFloatingPanel_onPanelClose;
        }

        private void HumanoidMappingStoringLoadFloatingPanel_onPanelClose(object sender, EventArgs e)
        {
            var panel = sender as HumanoidMappingStoringLoadFloatingPanel;
            panel.onPanelClose -= HumanoidMappingStoringLoadFloatingPanel_onPanelClose;
            // Any selection other than the three listed cases leaves the mapping unchanged; each
            // listed case applies one mapping to the component.
            switch (panel.selectedMapEnum)
            {
                default:
                    return;
                case ActiveMapSelection.MOTION_LIBRARY:
                    humanoidComponent.AutoMapFromMotionLibraryConvention();
                    return;
                case ActiveMapSelection.HUMAN_IK:
                    humanoidComponent.AutoMapFromHumanIKConvention();
                    return;
                case ActiveMapSelection.USER_PRESET:
                    humanoidComponent.ApplyBoneMap(panel.selectedBoneMap);
                    return;
            }
        }

        /// <summary>
        /// A click on any bone shows its whole body-part group. Each bone's enum name is converted
        /// to a display name and used to find the matching exposed reference in the exposed
        /// component.
        /// </summary>
        private void VisualPanel_onBoneSelect(object sender, HumanoidBoneBehaviour e)
        {
            var group = HumanoidCharacterMapping.GetBodyPart(e.bone);
            boneList.Clear();
            foreach (HumanBodyBone bone in group.nodes)
            {
                var exposedBone = exposedHumanoidComponent.FindDetailByFriendlyName<ExposedEntityReference>(StringUtils.ConvertEnumNameToDisplayName(bone.ToString()));
                boneList.Add(exposedBone);
            }
            RaiseOnValueChanged();
        }
    }
}
