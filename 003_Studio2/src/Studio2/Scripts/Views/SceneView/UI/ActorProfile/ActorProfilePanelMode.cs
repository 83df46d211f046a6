/*
 * Actor profile panel modes: editing an actor, adding one, or editing a preset.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
	public enum ActorProfilePanelMode
	{
		EDITING_ACTOR = 0,
		ADDING_ACTOR = 1,
		EDITING_PRESET = 2
	}
}
