/*
 * Contract for an object that supplies tooltip text on request.
 */
using UnityEngine;

public interface ITooltipActor
{
    string GetTooltip();
}
