/*
 * Two kinds of curve entry over linear time, for float and quaternion values.
 */
using Entities.Abstractions.Generics;

namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    public enum CurveEntryType
    {
        LinearTimeFloat,
        LinearTimeQuaternion,
    }
}
