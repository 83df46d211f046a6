/*
 * Drives the humanoid characterization figure. It subscribes to each serialized bone's click in
 * Awake and unsubscribes in OnDestroy. On request it repaints every bone as mapped or unmapped
 * from a humanoid component, and it re-raises a bone click as onBoneSelect carrying that bone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio2.Scripts.Views.DetailsView.UI.HumanoidComponent
{
    /// <summary>The figure of a humanoid in the humanoid details: its bones show their mapping and a click selects one.</summary>
    public class CharacterizationPanel : MonoBehaviour
    {
        [SerializeField] private List<HumanoidBoneBehaviour> bones = new List<HumanoidBoneBehaviour>();

        public event EventHandler<HumanoidBoneBehaviour> onBoneSelect;

        private void Awake()
        {
            foreach (var bone in bones)
            {
                bone.onClick += Bone_onClick;
            }
        }

        private void OnDestroy()
        {
            foreach (var bone in bones)
            {
                bone.onClick -= Bone_onClick;
            }
        }

        public void UpdateBonesStatus(Entities.Components.HumanoidComponent humanoidComponent)
        {
            foreach (var bone in bones)
            {
                // A bone counts as mapped when the component returns an entity for it.
                bone.SetMapped(humanoidComponent.GetBoneEntity(bone.bone) != null);
            }
        }

        private void Bone_onClick(object sender, EventArgs e)
        {
            onBoneSelect?.Invoke(this, (HumanoidBoneBehaviour)sender);
        }
    }
}
