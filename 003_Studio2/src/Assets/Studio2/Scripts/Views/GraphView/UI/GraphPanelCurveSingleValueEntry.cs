/*
 * Shows one value row of a curve and relays user toggles. The bound container's isVisible is
 * watched from OnEntryStart until OnEntryDestroyed, so any change refreshes the view through
 * RaiseOnValueChanged, whether it comes from this row or from the parent pushing visibility down.
 * ToggleGraphVisibility flips the container's state, announces the click to the row manager and
 * then refreshes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    public class GraphPanelCurveSingleValueEntry : DataViewEntryWithProperty<CurveSingleValueEntryContainer>
    {
        public event EventHandler<CurveSingleValueEntryContainer> onSingleValueEntryVisibilityToggleClick;

        [SerializeField]
        private HorizontalLayoutGroup layoutGroup;

        protected override string ViewName => value.name;
        public string Name => ViewName;
        /// <summary>
        /// isVisible is an EventVariable&lt;bool&gt; and is read here as a bool, which relies on
        /// that type's conversion to bool.
        /// </summary>
        public bool VisibleGraph => value.isVisible;
        public Color IndicatorColor => value.graphColor;

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            
            value.isVisible.onValueChanged -= IsVisible_onValueChanged;
        }

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            
            value.isVisible.onValueChanged += IsVisible_onValueChanged;
        }

        void IsVisible_onValueChanged(object sender, bool e)
        {
            RaiseOnValueChanged();
        }

        public void SetGraphVisibilityState(bool visibility)
        {
            value.SetVisibility(visibility);
        }

        public void SetSpacingFromSelectionDot(int spacing)
        {
            layoutGroup.spacing = spacing;
        }

        public void ToggleGraphVisibility()
        {
            value.SetVisibility(!value.isVisible);
            onSingleValueEntryVisibilityToggleClick.Invoke(this, value);
            RaiseOnValueChanged();
        }
    }
}
