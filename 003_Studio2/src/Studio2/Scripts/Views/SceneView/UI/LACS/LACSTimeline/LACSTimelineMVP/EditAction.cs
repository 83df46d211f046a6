/*
 * Two edit actions: Move (0) and Remove (1).
 */
namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
	public enum EditAction
	{
		Move = 0,
		Remove = 1
	}
}
