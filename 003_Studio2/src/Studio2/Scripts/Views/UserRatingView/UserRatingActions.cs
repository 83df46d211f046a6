/*
 * User actions numbered 0 to 7; the first four carry CoreUserAction, while the failures, scene
 * opening and livestream start do not.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UserRatingView
{
	public enum UserRatingActions
	{
		[CoreUserAction]
		RECORDING_FINISHED_SUCCESS = 0,
		[CoreUserAction]
		EXPORT_CLIPS_SUCCESS = 1,
		[CoreUserAction]
		LIVESTREAMING_END = 2,
		[CoreUserAction]
		MOTION_LIBRARY_DOWNLOAD = 3,
		OPEN_SCENE = 4,
		RECORDING_FINISHED_FAILED = 5,
		EXPORT_CLIPS_FAILED = 6,
		LIVESTREAMING_START = 7,
	}
}
