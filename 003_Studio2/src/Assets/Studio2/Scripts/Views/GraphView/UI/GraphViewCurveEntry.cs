/*
 * Shows one curve in the graph panel's list together with its value rows, which it owns in entries
 * and hands to a CurveSingleValueEntryManager for display. OnEntryStart rebuilds the rows from the
 * curve's runtime type and sets their indent: a FloatCurve gets one row and no padding, and a
 * QuaternionCurve gets a 20-unit indent. Visibility flows both ways. Changes to the curve's
 * visible flag are pushed down to the rows, and row or whole-curve toggles are reported outward
 * through onGraphVisibilityToggleClick with the curve concerned.
 */
using System;
using Entities.Abstractions.Generics;
using Entities.Animation.AnimXCurves;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    public class GraphViewCurveEntry : DataViewEntryWithProperty<TimeCurveContainer>
    {
        public event EventHandler<TimeCurveContainer> onGraphVisibilityToggleClick;
        
        public bool IsCompositeElement => value.curveType == typeof(QuaternionCurve);

        public readonly EventList<CurveSingleValueEntryContainer> entries = new EventList<CurveSingleValueEntryContainer>();

        [SerializeField]
        private CurveSingleValueEntryManager entryManager;
        
        public string GraphName => value.shortName;

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            
            value.visible.onValueChanged -= Visible_onValueChanged;
            entryManager.onSingleValueEntryVisibilityToggleClick -= EntryManager_onSingleValueEntryVisibilityToggleClick;
        }

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            
            entryManager.onSingleValueEntryVisibilityToggleClick += EntryManager_onSingleValueEntryVisibilityToggleClick;
            value.visible.onValueChanged += Visible_onValueChanged;
            
            // Clearing first keeps rows from an earlier start from piling up when the entry is
            // started again.
            entries.Clear();
            CreateElementContainers();
        }

        void CreateElementContainers()
        {
            if (value.curveType == typeof(FloatCurve))
            {
                entries.Add(new CurveSingleValueEntryContainer(value, CurveEntryType.LinearTimeFloat));
                entryManager.SetLayoutLeftPadding(0);
                RaiseOnValueChanged();

            }
            else if (value.curveType == typeof(QuaternionCurve))
            {
                entryManager.SetLayoutLeftPadding(20);
                RaiseOnValueChanged();
            }
        }
        
        protected override string ViewName => value.name;

        public void SetSpacingFromSelectionDot(int leftPadding)
        {
            entryManager.SetSpacingFromSelectionDot(leftPadding);
        }

        //PUBLIC METHODS ------------------------------
        public void ToggleGraphVisiblity()
        {
            // The new value reaches Visible_onValueChanged through the subscription made in
            // OnEntryStart, which passes it down to the rows.
            value.visible.Value = !value.visible.Value;
            onGraphVisibilityToggleClick?.Invoke(this,value);

            RaiseOnValueChanged();
        }
        
        //Events ---------------------------
        private void Visible_onValueChanged(object sender, bool e)
        {
            entryManager.SetVisibilityState(e);
        }


        /// <summary>
        /// A row holding a sub-curve reports that sub-curve; otherwise the parent curve is
        /// reported.
        /// </summary>
        private void EntryManager_onSingleValueEntryVisibilityToggleClick(object sender, CurveSingleValueEntryContainer e)
        {
            if (e.specificCurve != null)
            {
                onGraphVisibilityToggleClick?.Invoke(this, e.specificCurve);
            }
            else
            {
                onGraphVisibilityToggleClick?.Invoke(this, e.parentCurveContainer);
            }
            RaiseOnValueChanged();
        }
    }
}
