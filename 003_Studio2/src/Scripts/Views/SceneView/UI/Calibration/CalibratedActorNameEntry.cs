/*
 * Positions a calibration-view label for an actor on screen, just above the head bone of the
 * actor's humanoid rig. OnEntryStart reads the name and profile color from the bound
 * ActorProfileComponent and picks a readable text color for that background. It then caches the
 * head bone entity and the main camera and places the label; SetPosition reuses those cached
 * references each time it is called.
 */
using Entities;
using Entities.Components;
using EntityTypes.Animation;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CalibratedActorNameEntry : DataViewEntryWithProperty<ActorProfileComponent>
    {
        #region Properties

        protected override string ViewName => value.entity.name;

        public Color ActorProfileColor { get; private set; }
        public Color ActorNameTextColor { get; private set; }
        public string ActorName { get; private set; }

        #endregion

        #region Class Fields

        private Entity _targetEntityBone;
        private Camera _camera;

        #endregion

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            
            var entity = value.entity;
            ActorName = entity.name;
            ActorProfileColor = value.color.ConvertToUnity();
            ActorNameTextColor = ActorProfileColor.GetPrimaryTextColorOnBgColor();
            
            // Without a HumanoidComponent there is no head bone to follow, so the entry fails here
            // instead of failing on a null bone later in SetPosition.
            if (!entity.TryGetComponent(out HumanoidComponent humanoidComponent))
                throw new MissingComponentException(nameof(humanoidComponent));
            
            _targetEntityBone = humanoidComponent.GetBoneEntity(HumanBodyBone.Head);
            _camera = Camera.main;

            SetPosition();
        }

        public void SetPosition()
        {
            // Lifts the target 0.22 world units above the head bone so the label sits over the
            // head. For example, a head at y 1.6 is projected from y 1.82.
            var pos = _targetEntityBone.transform.position.ConvertToUnity()  + new Vector3(0, 0.22f, 0);
            transform.position = _camera.WorldToScreenPoint(pos);
        }
    }
}
