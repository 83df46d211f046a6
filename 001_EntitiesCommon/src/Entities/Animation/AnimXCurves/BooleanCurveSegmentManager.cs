using System.Collections.Generic;
using EntityTypes;
using Entities.Animation.Layers;
using Entities.Helper;

namespace Entities.Animation.AnimXCurves
{
    /// <summary>
    /// Reads a bool (step) curve as on-segments and works out the key edits that add, move or remove a segment.
    /// The edits are returned, not applied: the scene applies them so that they can be undone.
    /// </summary>
    public class BooleanCurveSegmentManager
    {
        public static readonly TimeLong DefaultSegmentLength = new TimeLong(0.2);

        private readonly FloatCurve _curve;
        private readonly BaseLayer _layer;

        public BooleanCurveSegmentManager(FloatCurve curve, BaseLayer layer)
        {
            _curve = curve;
            _layer = layer;
        }

        public FloatCurve GetCurve() => _curve;

        public List<BoolCurveSegment> GenerateSegments()
        {
            var segments = new List<BoolCurveSegment>();
            TimeLong? start = null;
            for (var i = 0; i < _curve.keyCount; i++)
            {
                var on = _curve.GetKeyBoolValue(i);
                if (on && start == null)
                    start = _curve.GetKeyTime(i);
                else if (!on && start != null)
                {
                    segments.Add(new BoolCurveSegment(start.Value, _curve.GetKeyTime(i)));
                    start = null;
                }
            }

            if (start != null)
                segments.Add(new BoolCurveSegment(start.Value, TimeLong.Max(start.Value, _layer.range.end)));

            return segments;
        }

        /// <summary>
        /// A segment of the default length starting at <paramref name="time"/>, cut short by the next segment and the layer's
        /// end; none outside the layer's range or inside a segment.
        /// </summary>
        public void AddSegment(out List<EditCurveOperation> operations, TimeLong time)
        {
            operations = new List<EditCurveOperation>();
            if (time < _layer.range.start || time >= _layer.range.end)
                return;
            var end = TimeLong.Min(time + DefaultSegmentLength, _layer.range.end);
            foreach (var segment in GenerateSegments())
            {
                if (time >= segment.startKey.time && time <= segment.endKey.time)
                    return;
                if (segment.startKey.time > time && segment.startKey.time < end)
                    end = segment.startKey.time;
            }

            operations.Add(new EditCurveOperation(EditCurveOperation.OperationType.SetKey, time, 1f));
            operations.Add(new EditCurveOperation(EditCurveOperation.OperationType.SetKey, end, 0f));
        }

        /// <summary>
        /// Moves one end of a segment, or the whole segment for <see cref="ResizeHandlerSide.Both"/>, by an offset, keeping
        /// the segment inside the layer's range and at least one tick long.
        /// </summary>
        public void MoveSegment(out List<EditCurveOperation> operations, BoolCurveSegment segment, TimeLong offset, ResizeHandlerSide side)
        {
            var start = segment.startKey.time;
            var end = segment.endKey.time;
            var one = new TimeLong(1L);
            operations = new List<EditCurveOperation>
            {
                new EditCurveOperation(EditCurveOperation.OperationType.RemoveKey, side == ResizeHandlerSide.Right ? end : start)
            };
            if (side == ResizeHandlerSide.Both)
            {
                offset = TimeLong.Max(TimeLong.Min(offset, _layer.range.end - end), _layer.range.start - start);
                operations.Add(new EditCurveOperation(EditCurveOperation.OperationType.RemoveKey, end));
                operations.Add(new EditCurveOperation(EditCurveOperation.OperationType.SetKey, start + offset, 1f));
                operations.Add(new EditCurveOperation(EditCurveOperation.OperationType.SetKey, end + offset, 0f));
            }
            else if (side == ResizeHandlerSide.Left)
                operations.Add(new EditCurveOperation(EditCurveOperation.OperationType.SetKey, TimeLong.Min(TimeLong.Max(start + offset, _layer.range.start), end - one), 1f));
            else
                operations.Add(new EditCurveOperation(EditCurveOperation.OperationType.SetKey, TimeLong.Max(TimeLong.Min(end + offset, _layer.range.end), start + one), 0f));
        }

        public List<EditCurveOperation> RemoveSegment(BoolCurveSegment segment) => new List<EditCurveOperation>
        {
            new EditCurveOperation(EditCurveOperation.OperationType.RemoveKey, segment.startKey.time),
            new EditCurveOperation(EditCurveOperation.OperationType.RemoveKey, segment.endKey.time)
        };
    }
}
