/*
 * Checks key selection on a single graph curve entry. A plain click replaces the selection, and a
 * modifier click on a selected key removes it. The single-key event fires twice for these four
 * clicks. Deleting with nothing selected leaves the curve's keys intact.
 */
using Assets.Studio2.Scripts.Views.GraphView;
using Entities.Animation.AnimXCurves;
using EntityTypes;
using Studio2.Scripts.Views.GraphView.UI;
using Studio2.Tests.UI;
using UnityEngine;
using Xunit;

namespace Studio2.Tests.Capture
{
    [Collection("Unity")]
    public class GraphKeyTests
    {
        [Fact]
        public void A_plain_click_replaces_the_selection_and_a_modifier_click_on_a_selected_key_deselects_it()
        {
            var curve = GraphViewTests.Curve(3);
            var entryObject = UnityHost.NewInactive("GraphInterfaceEntry");
            var entry = entryObject.AddComponent<GraphInterfaceEntry>();
            entryObject.SetActive(true);
            ((IViewGeneric)entry).InitializeData(new TimeCurveContainer(curve, "Hips.x"));
            var singleSelections = 0;
            entry.onSelectSingleKeyInThisEntry += (_, _) => singleSelections++;

            entry.SelectKey(0, false);
            entry.SelectKey(1, true);
            entry.SelectKey(2, false);        // replaces both
            // Curve(3) places keys at 0, 0.5 and 1.0 seconds, so key index 2 is the one at 1.0.
            Assert.Equal(new TimeLong(1.0), Assert.Single(entry.selectedKeys).time);
            entry.SelectKey(2, true);         // toggles it off
            Assert.Empty(entry.selectedKeys);
            Assert.Equal(2, singleSelections);

            entry.DeleteSelectedKeys();       // nothing selected: the curve keeps its keys
            Assert.Equal(3, curve.keyCount);
            Object.DestroyImmediate(entryObject);
        }
    }
}
