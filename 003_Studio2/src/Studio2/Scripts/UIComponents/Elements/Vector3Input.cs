/*
 * One bit per axis so masks combine: XY is 3, ALL is 7 and NONE is 0.
 */
#region

using System;
using UnityEngine;

#endregion

namespace Assets.Studio2.Scripts.UIComponents.Elements
{
    [Flags]
    public enum Vector3Values
    {
        NONE = 0,
        X = 1 << 0,
        Y = 1 << 1,
        Z = 1 << 2,
        XY = X | Y,
        XZ = X | Z,
        YZ = Y | Z,
        ALL = X | Y | Z
    }
}
