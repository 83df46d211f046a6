/*
 * Describes a requested edit of one segment: the action, the foot, the segment, an offset and the
 * resize side. The layer variant copies every value from an existing request and adds the layer.
 * Setters are protected, so values can change after construction only from these classes or
 * subclasses.
 */
using System;
using Entities.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    public class LayerSegmentEditRequestEventArgs : SegmentEditRequestEventArgs
    {
        public UILayer Layer { get; private set; }

        /// <summary>
        /// Built from an existing request, so a request can be re-raised with layer context without
        /// restating each field.
        /// </summary>
        public LayerSegmentEditRequestEventArgs(UILayer layer, SegmentEditRequestEventArgs eventArgs) : base(eventArgs.EditAction, eventArgs.Foot, eventArgs.Segment, eventArgs.Offset, eventArgs.Side)
        {
            Layer = layer;
        }
    }

    public class SegmentEditRequestEventArgs : EventArgs
    {
        public EditAction EditAction { get; protected set; }
        public Foot Foot { get; protected set; }
        public BoolCurveSegment Segment { get; protected set; }
        public float Offset { get; protected set; }
        public ResizeHandlerSide Side { get; protected set; }

        public SegmentEditRequestEventArgs(EditAction editAction, Foot foot, BoolCurveSegment segment, float offset, ResizeHandlerSide side)
        {
            this.EditAction = editAction;
            this.Foot = foot;
            this.Segment = segment;
            this.Offset = offset;
            this.Side = side;
        }
    }
}
