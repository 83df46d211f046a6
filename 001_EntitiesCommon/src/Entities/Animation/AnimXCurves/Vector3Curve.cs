/*
 * A position curve whose in-between values are a straight-line blend of the neighbouring keys.
 */
using System.Numerics;

namespace Entities.Animation.AnimXCurves
{
    public class Vector3Curve : AnimationCurve<Vector3>
    {
        protected override Vector3 Interpolate(Vector3 from, Vector3 to, float factor) => Vector3.Lerp(from, to, factor);
    }
}
