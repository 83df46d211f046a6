using System.Collections.Generic;
using UnityEngine;

namespace StudioCore
{
    /// <summary>
    /// Helper lines drawn in the 3D view, one per id: drawing again under the same id moves that line.
    /// </summary>
    public static class GizmoDrawer
    {
        public readonly struct Line
        {
            public readonly Vector3 From;
            public readonly Vector3 To;
            public readonly float Width;
            public readonly Color Color;

            public Line(Vector3 from, Vector3 to, float width, Color color)
            {
                From = from;
                To = to;
                Width = width;
                Color = color;
            }
        }

        private static readonly Dictionary<string, Line> s_lines = new Dictionary<string, Line>();

        public static IReadOnlyDictionary<string, Line> Lines => s_lines;

        public static void DrawLine(string id, Vector3 from, Vector3 to, float width, Color color)
        {
            s_lines[id] = new Line(from, to, width, color);
        }
    }
}
