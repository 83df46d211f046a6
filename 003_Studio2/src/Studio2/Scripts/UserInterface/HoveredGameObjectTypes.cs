/*
 * Kinds of hovered object; None (0) is the default value, and Gizmo is 1.
 */
using UnityEngine;

[System.Serializable]
public enum HoveredGameObjectTypes
{
	None = 0,
	Gizmo = 1,
}
