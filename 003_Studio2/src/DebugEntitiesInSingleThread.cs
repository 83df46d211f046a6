/*
 * Empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour.
 */
using UnityEngine;

public class DebugEntitiesInSingleThread : MonoBehaviour
{
}
