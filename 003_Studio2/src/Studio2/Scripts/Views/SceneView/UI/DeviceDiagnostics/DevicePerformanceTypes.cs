/*
 * Two device performance metrics; NetworkHealth (0) is the default value.
 */
namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
	public enum DevicePerformanceTypes
	{
		NetworkHealth = 0,
		CpuSolver = 1
	}
}
