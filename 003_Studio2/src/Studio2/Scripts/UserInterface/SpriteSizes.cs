/*
 * Three sprite size tiers; EXTRA_SMALL (0) is the default value.
 */
using UnityEngine;

[System.Serializable]
public enum SpriteSizes
{
    EXTRA_SMALL = 0,
    SMALL = 1,
    LARGE = 2
}
