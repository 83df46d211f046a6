/*
 * Which humanoid map source is active; NONE (0) means no source has been chosen.
 */
namespace Assets.Studio2.Scripts.Views.SceneView.UI.HumanoidMappingStoring
{
	public enum ActiveMapSelection
	{
		NONE = 0,
		MOTION_LIBRARY = 1,
		HUMAN_IK = 2,
		USER_PRESET = 3
	}
}
