/*
 * Where a sensor tooltip sits; Bottom (0) is the default value.
 */
#region


#endregion

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
	public enum SensorTooltipPosition
	{
		Bottom = 0,
		Right = 1
	}
}
