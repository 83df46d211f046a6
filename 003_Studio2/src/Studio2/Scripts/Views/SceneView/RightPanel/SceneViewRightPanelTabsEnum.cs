/*
 * Right panel tabs with fixed values 0 to 4; Unity stores enum fields as integers, so renumbering
 * would remap any serialized tab field.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel
{
    [System.Serializable]
    public enum SceneViewRightPanelTabsEnum
    {
        Debug = 0,
        Details = 1,
        LiveForward = 2,
        Export = 3,
        SceneHistory = 4,

    }
}
