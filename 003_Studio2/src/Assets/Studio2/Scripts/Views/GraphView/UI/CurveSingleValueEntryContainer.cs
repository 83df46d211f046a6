/*
 * Represents one value row under a graph curve entry and routes its color, name and visibility to
 * the right curve. When the entry type is LinearTimeQuaternion, the row speaks for its own
 * specificCurve; for every other type it uses the parent container. A quaternion row therefore
 * needs specificCurve, which only the three-argument constructor sets. isVisible holds the row's
 * own state, while SetVisibility also writes the visible flag of whichever curve the row stands
 * for.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    public class CurveSingleValueEntryContainer
    {
        public TimeCurveContainer parentCurveContainer;
        public TimeCurveContainer specificCurve;

        public CurveEntryType curveEntryType;

        public bool isQuaternionCurve => curveEntryType == CurveEntryType.LinearTimeQuaternion;

        public Color graphColor
        {
            get
            {
                if (isQuaternionCurve)
                {
                    return specificCurve.graphColor;
                }
                return parentCurveContainer.graphColor;
            }
        }

        public string name
        {
            get
            {
                if (isQuaternionCurve)
                {
                    return specificCurve.name;
                }
                return parentCurveContainer.name;
            }
        }

        public readonly EventVariable<bool> isVisible = new EventVariable<bool>();

        public CurveSingleValueEntryContainer(TimeCurveContainer parentCurve, CurveEntryType curveEntryType)
        {
            parentCurveContainer = parentCurve;
            this.curveEntryType = curveEntryType;
        }

        public CurveSingleValueEntryContainer(TimeCurveContainer parentCurve, TimeCurveContainer specificCurve, CurveEntryType curveEntryType)
        {
            this.parentCurveContainer = parentCurve;
            this.specificCurve = specificCurve;
            this.curveEntryType = curveEntryType;
        }

        /// <summary>
        /// The row flag is set before the curve flag, so a listener on the curve's visible variable
        /// sees the row already updated.
        /// </summary>
        public void SetVisibility(bool visibility)
        {
            isVisible.Value = visibility;
            if (isQuaternionCurve)
            {
                specificCurve.visible.Value = visibility;
            }
            else
            {
                parentCurveContainer.visible.Value = visibility;
            }
        }
    }
}
