/*
 * Nine library asset kinds numbered 1 to 9; 0 is unnamed.
 */
using UnityEngine;

[System.Serializable]
public enum LibraryAssetType
{
	Actor = 1,
	Box = 2,
	Character = 3,
	Environment = 4,
	Animation = 5,
	Camera = 6,
	Pose = 7,
	Light = 8,
	Prop = 9,
}
