/*
 * Builds graph view UI in code and checks two flows. In the first, the Delete key removes keys
 * selected across several curve entries, and a plain click moves the selection to another curve.
 * In the second, the curve list gives each curve a value row, and the row's visibility toggle
 * writes the curve container's visible flag. Components receive their serialized references
 * through UnityHost.SetField, and one frame is run after SetDataSource before entries are read
 * back from the hierarchy. Curve is shared with the key tests.
 */
using System.Linq;
using Assets.Studio2.Scripts.Views.GraphView;
using Assets.Studio2.Scripts.Views.GraphView.UI;
using Assets.Studio2.Scripts.Views.GraphView.UI.GraphViewMainPanel;
using Entities.Abstractions.Generics;
using Entities.Animation.AnimXCurves;
using EntityTypes;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.GraphView.UI;
using Studio2.Tests.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio2.Tests.Capture
{
    [Collection("UI")]
    public class GraphViewTests
    {
        /// <summary>
        /// Key i sits at i*0.5 seconds with value i; for example, Curve(4) gives keys at 0, 0.5,
        /// 1.0 and 1.5 with values 0 to 3.
        /// </summary>
        internal static FloatCurve Curve(int keys)
        {
            var curve = new FloatCurve();
            for (int i = 0; i < keys; i++)
            {
                curve.AddKey(new TimeLong(i * 0.5), i);
            }
            return curve;
        }

        [Fact]
        public void E5_the_delete_key_removes_the_keys_selected_across_the_graph_curves()
        {
            // A plain GameObject carrying a GraphInterfaceEntry serves as the manager's
            // prefabSource.
            var entryPrefab = new GameObject("GraphInterfaceEntry");
            entryPrefab.AddComponent<GraphInterfaceEntry>();
            var graphObject = UnityHost.NewInactive("GraphElements");
            var container = UnityHost.NewInactive("Container", graphObject.transform);
            container.SetActive(true);
            var manager = graphObject.AddComponent<GraphElementsManager>();
            UnityHost.SetField(manager, "prefabSource", entryPrefab);
            UnityHost.SetField(manager, "container", container.transform);
            var deleteHandler = graphObject.AddComponent<GraphKeyDeleteHandler>();
            UnityHost.SetField(deleteHandler, "graphElementsManager", manager);
            graphObject.SetActive(true);
            var hipsY = Curve(4);
            var hipsX = Curve(3);
            manager.SetDataSource(new EventList<TimeCurveContainer> { new TimeCurveContainer(hipsY, "Hips.y"), new TimeCurveContainer(hipsX, "Hips.x") });
            // One frame lets entries appear under the container; the test then reads them in child
            // order, with entries[0] for Hips.y and entries[1] for Hips.x.
            UnityPlayerLoop.RunFrame(0.02f);
            var entries = Enumerable.Range(0, container.transform.childCount)
                                    .Select(i => container.transform.GetChild(i).GetComponent<GraphInterfaceEntry>()).ToList();

            entries[0].SelectKey(0, false);
            entries[1].SelectKey(2, false);          // a plain click in another curve takes the selection there
            Assert.Empty(entries[0].selectedKeys);
            // A modifier click adds index 1 (0.5 s) of the first curve, so two keys are selected
            // across the two curves.
            entries[0].SelectKey(1, true);
            Assert.False(entries[1].bezierHandlesVisible);   // two keys selected: no Bezier handles

            // The key is held down across one frame so that the per-frame input check of the
            // delete handler sees it.
            Input.PressKey(KeyCode.Delete);
            UnityPlayerLoop.RunFrame(0.02f);
            Input.ReleaseKey(KeyCode.Delete);

            // Hips.y drops its key at 0.5 s, going from 4 keys to 3, and Hips.x drops index 2,
            // going from 3 keys to 2.
            Assert.Equal(3, hipsY.keyCount);
            Assert.DoesNotContain(new TimeLong(0.5), Enumerable.Range(0, hipsY.keyCount).Select(hipsY.GetKeyTime));
            Assert.Equal(2, hipsX.keyCount);
            // Once the two-key selection is gone, the second entry is expected to show its Bezier
            // handles again.
            Assert.True(entries[1].bezierHandlesVisible);
            Object.DestroyImmediate(graphObject);
            Object.DestroyImmediate(entryPrefab);
        }
            /// <summary>
            /// Builds a curve entry template that holds a value-row manager, then lists two curves
            /// through an ObjectGenericInstancer built from that template.
            /// </summary>
            [Fact]
        public void E5_each_listed_curve_gets_its_value_row_and_hiding_the_curve_from_its_row_hides_it()
        {
            // The templates are wired through SetField while inactive and activated only after
            // their references are set.
            var rowTemplate = UnityHost.NewInactive("ValueRow");
            UnityHost.SetField(rowTemplate.AddComponent<GraphPanelCurveSingleValueEntry>(), "layoutGroup", rowTemplate.AddComponent<HorizontalLayoutGroup>());
            var curveTemplate = UnityHost.NewInactive("GraphViewCurveEntry");
            var curveEntry = curveTemplate.AddComponent<GraphViewCurveEntry>();
            var rowsObject = UnityHost.NewInactive("ValueRows", curveTemplate.transform);
            var rows = rowsObject.AddComponent<CurveSingleValueEntryManager>();
            UnityHost.SetField(rows, "prefabSource", rowTemplate);
            UnityHost.SetField(rows, "curveEntry", curveEntry);
            UnityHost.SetField(rows, "containerLayoutGroup", rowsObject.AddComponent<VerticalLayoutGroup>());
            rowsObject.SetActive(true);
            UnityHost.SetField(curveEntry, "entryManager", rows);
            rowTemplate.SetActive(true);
            curveTemplate.SetActive(true);
            var listObject = UnityHost.NewInactive("Curves");
            UnityHost.SetField(listObject.AddComponent<ObjectGenericInstancer>(), "prefabSource", curveTemplate);
            listObject.SetActive(true);
            var hipsY = new TimeCurveContainer(Curve(3), "Hips.y");
            listObject.GetComponent<ObjectGenericInstancer>().SetDataSource(new EventList<TimeCurveContainer> { hipsY, new TimeCurveContainer(Curve(2), "Hips.x") });
            // One frame lets the instancer create a curve entry per container, each with its value
            // row, in data order.
            UnityPlayerLoop.RunFrame(0.02f);

            var valueRows = listObject.GetComponentsInChildren<GraphPanelCurveSingleValueEntry>();
            Assert.Equal(new[] { "Hips.y", "Hips.x" }, valueRows.Select(r => r.Name));
            // After the curve entry's own toggle, the container's visible flag and the row's
            // VisibleGraph both read true.
            listObject.GetComponentInChildren<GraphViewCurveEntry>().ToggleGraphVisiblity();
            Assert.True(hipsY.visible.Value);
            Assert.True(valueRows[0].VisibleGraph);
            // Toggling from the value row writes through to the same container, clearing its
            // visible flag.
            valueRows[0].ToggleGraphVisibility();
            Assert.False(hipsY.visible.Value);
            Object.DestroyImmediate(listObject);
        }
    }
}
