/*
 * Calibration kinds, with Pose at 1 and Position at 2; 0 is unnamed.
 */
using UnityEngine;

[System.Serializable]
public enum CalibrationTypes
{
	Pose = 1,
	Position = 2,
}
