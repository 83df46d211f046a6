/*
 * Hand filter kinds; the only member, SMOOTHING, is 1, so 0 has no name.
 */
using UnityEngine;

public enum ActorHandsFilters
{
	SMOOTHING = 1,
}
