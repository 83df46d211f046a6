using EntityTypes;

namespace Entities.Animation.AnimXCurves
{
    /// <summary>One key edit of a curve: set the value at a time, or remove the key at a time.</summary>
    public readonly struct EditCurveOperation
    {
        public enum OperationType
        {
            SetKey,
            RemoveKey
        }

        public EditCurveOperation(OperationType type, TimeLong time, float value = 0f)
        {
            this.type = type;
            this.time = time;
            this.value = value;
        }

        public OperationType type { get; }
        public TimeLong time { get; }
        public float value { get; }
    }
}
