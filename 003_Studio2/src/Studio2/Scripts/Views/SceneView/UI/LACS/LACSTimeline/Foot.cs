/*
 * Names the left (0) or right (1) foot.
 */
#region


#endregion

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
	public enum Foot
	{
		Left = 0,
		Right = 1
	}
}
