/*
 * Pairs an animation curve with the display data a graph view needs: a name, a color, the curve's
 * runtime type captured once at construction, and two observable flags for visibility and
 * highlighting that other views subscribe to. One constructor picks a random hue at full
 * saturation and value; the other takes the given color.
 */
using System;
using Entities.Animation.AnimXCurves;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.GraphView
{
    public class TimeCurveContainer
    {
        public string shortName => name;

        public readonly IAnimationCurve curve;

        public string name;
        public Color graphColor = Color.white;
        public Type curveType;

        public readonly EventVariable<bool> visible = new EventVariable<bool>();
        public readonly EventVariable<bool> highlight = new EventVariable<bool>();

        public TimeCurveContainer(IAnimationCurve curve, string name)
        {
            this.curve = curve;
            this.name = name;

            var data = UnityEngine.Random.ColorHSV(0f, 1f, 1f, 1f, 1f, 1f);
            graphColor = data;

            curveType = curve.GetType();
        }

        public TimeCurveContainer(IAnimationCurve curve, string name, Color graphColor)
        {
            this.curve = curve;
            this.name = name;
            this.graphColor = graphColor;

            curveType = curve.GetType();
        }

    }
}
