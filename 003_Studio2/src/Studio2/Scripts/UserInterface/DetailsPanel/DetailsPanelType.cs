/*
 * Which details panel to show; None (0) is the default value.
 */
using UnityEngine;

[System.Serializable]
public enum DetailsPanelType
{
    None = 0,
    Entity = 1,
    Clip = 2,
    Action = 3,
}
