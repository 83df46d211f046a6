/*
 * Body filter kinds numbered from 1, so the default value 0 has no name.
 */
using UnityEngine;

public enum ActorBodyFilters
{
	LOCOMOTION = 1,
	TOEBEND = 2,
	TREADMILL = 3,
	KNEEPOP = 4,
}
