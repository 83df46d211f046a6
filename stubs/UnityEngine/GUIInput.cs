// Stand-in for Unity's immediate-mode GUI input and display (UnityEngine.IMGUIModule): the user's clicks on buttons,
// given by their label, and the texts drawn in the current frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GUI
    {
        private static readonly HashSet<string> pendingClicks = new HashSet<string>();
        private static readonly List<string> drawnTexts = new List<string>();
        private static int drawnFrame = -1;

        /// <summary>The user clicks the button labelled <paramref name="buttonText"/>: the next time it is drawn it answers true.</summary>
        public static void Click(string buttonText) => pendingClicks.Add(buttonText);

        /// <summary>The labels and buttons drawn in the current frame, in order.</summary>
        public static IReadOnlyList<string> DrawnTexts => drawnFrame == Time.frameCount ? drawnTexts : Array.Empty<string>();

        private static void Draw(string text)
        {
            if (drawnFrame != Time.frameCount)
            {
                drawnTexts.Clear();
                drawnFrame = Time.frameCount;
            }
            drawnTexts.Add(text ?? "");
        }

        private static bool Press(string text)
        {
            Draw(text);
            return pendingClicks.Remove(text ?? "");
        }
    }
}
