/*
 * Two timeline element panels; Graphs (0) is the default value.
 */
using UnityEngine;

[System.Serializable]
public enum TimelineElementsPanel
{
    Graphs = 0,
    LacsElements = 1,
}
