/*
 * Builds and keeps one GraphPanelCurveSingleValueEntry view for each row container in the owning
 * curve entry's entries list, which is bound at Awake through the base instancer's SetDataSource.
 * Each created view has its visibility-toggle event hooked, and the hook is removed when the view
 * is destroyed. Clicks are forwarded outward through this manager's own event, which the curve
 * entry listens to. Public methods push visibility and layout spacing down to the rows.
 */
using System;
using Entities.Abstractions.Generics;
using Studio2.Scripts.Models;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    public class CurveSingleValueEntryManager : EntryGenericInstancer<GraphPanelCurveSingleValueEntry>
    {
        public event EventHandler<CurveSingleValueEntryContainer> onSingleValueEntryVisibilityToggleClick;

        [SerializeField]
        private GraphViewCurveEntry curveEntry;

        [SerializeField]
        private UnityEngine.UI.VerticalLayoutGroup containerLayoutGroup;

        /// <summary>
        /// The serialized curveEntry supplies the row list, so it has to be assigned before Awake
        /// or reading its entries throws.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetDataSource(curveEntry.entries);
        }

        protected override void OnEntryToBeCreated(GraphPanelCurveSingleValueEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            entry.onSingleValueEntryVisibilityToggleClick += Entry_onSingleValueEntryVisibilityToggleClick;
        }

        protected override void OnEntryToBeDestroyed(GraphPanelCurveSingleValueEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onSingleValueEntryVisibilityToggleClick -= Entry_onSingleValueEntryVisibilityToggleClick;
        }

        //PUBLIC METHODS -------------
        public void SetVisibilityState(bool visibility)
        {
            foreach (GraphPanelCurveSingleValueEntry entry in entries)
            {
                entry.SetGraphVisibilityState(visibility);
                break;
            }
        }

        public void SetVisibilityState(CurveSingleValueEntryContainer singleValueEntryContainer, bool visibility)
        {
            // Rows are matched by reference to their container, so a container that is not in the
            // list changes nothing; the first match ends the search.
            foreach (GraphPanelCurveSingleValueEntry entry in entries)
            {
                if (entry.value == singleValueEntryContainer)
                {
                    entry.SetGraphVisibilityState(visibility);
                    break;
                }
            }
        }

        public void SetLayoutLeftPadding(int leftPadding)
        {
            containerLayoutGroup.padding.left = leftPadding;
        }

        /// <summary>
        /// Despite the parameter name, the value becomes the layout spacing of each row's
        /// horizontal group.
        /// </summary>
        public void SetSpacingFromSelectionDot(int leftPadding)
        {
            foreach (GraphPanelCurveSingleValueEntry entry in entries)
            {
                entry.SetSpacingFromSelectionDot(leftPadding);
            }
        }

        private void Entry_onSingleValueEntryVisibilityToggleClick(object sender, CurveSingleValueEntryContainer e)
        {
            onSingleValueEntryVisibilityToggleClick.Invoke(sender, e);
        }
    }
}
