/*
 * Dashboard panels, each with a Description holding its display name, which is read through
 * reflection on the member.
 */
using System.ComponentModel;
using UnityEngine;

public enum DashboardPanelsEnum
{
	[Description("Home")]
	Home = 0,

	[Description("Projects")]
	Projects = 1,

	[Description("Single project")]
	SingleProject = 2,
	
	[Description("Motion Library")]
	MotionLibrary = 3,

	[Description("Samples")]
	Samples = 4,

	[Description("Team Library")]
	TeamLibrary = 5,
}
