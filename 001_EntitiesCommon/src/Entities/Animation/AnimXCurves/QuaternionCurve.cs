/*
 * A rotation curve whose in-between values come from spherical interpolation of the neighbouring
 * keys.
 */
using System.Numerics;

namespace Entities.Animation.AnimXCurves
{
    public class QuaternionCurve : AnimationCurve<Quaternion>
    {
        protected override Quaternion Interpolate(Quaternion from, Quaternion to, float factor) => Quaternion.Slerp(from, to, factor);
    }
}
