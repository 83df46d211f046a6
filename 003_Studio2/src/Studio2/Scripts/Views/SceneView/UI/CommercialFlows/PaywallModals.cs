/*
 * Paywall modal kinds with values 0, 3 and 4; 1 and 2 are unnamed.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
	public enum PaywallModalType
	{
		GENERIC_SUBSCRIPTION_PLAN = 0,
		FACE_CAPTURE_ADDON_NEEDED = 3,
		SMARTSUIT_PRO_II_NEEDED = 4
	}
}
