using EntityTypes;
using Entities.Helper;

namespace Entities.Animation.AnimXCurves
{
    /// <summary>A curve of keys over animation time.</summary>
    public interface IAnimationCurve
    {
        int keyCount { get; }

        TimeLong GetKeyTime(int index);

        TimeRangeLong GetRange();

        void RemoveKeyAt(int index);
    }
}
