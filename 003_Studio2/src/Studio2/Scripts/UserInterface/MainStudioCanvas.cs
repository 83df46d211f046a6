/*
 * The two top-level canvases: Dashboard, which is 0 and the default, and Scene.
 */
using UnityEngine;

[System.Serializable]
public enum MainStudioCanvas
{
    Dashboard = 0,
    Scene = 1
}
