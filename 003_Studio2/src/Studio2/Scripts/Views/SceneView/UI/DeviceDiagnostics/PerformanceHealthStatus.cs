/*
 * Health levels ordered from Good (0) to Bad (2), so a higher value means worse health.
 */
namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
	public enum PerformanceHealthStatus
	{
		Good = 0,
		Medium = 1,
		Bad = 2
	}
}
