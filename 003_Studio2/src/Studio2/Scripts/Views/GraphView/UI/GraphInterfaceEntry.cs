/*
 * Keeps a selection of one curve's keys, identified by time rather than index, and edits the curve
 * through it. Clicks go to SelectKey, which raises the added, removed and single-select events so
 * outside code can follow the selection. A drag runs in order: DragSelectedKeys raises the drag
 * events, CommandStartKeyDragging records where each selected key starts, MoveSelectedKeys
 * repositions keys from those starts, and CommandEndKeyDragging forgets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Views.GraphView;
using Entities.Animation.AnimXCurves;
using EntityTypes;
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>
    /// The keys of one curve in the graph view: the user selects keys (one, or more with the modifier) and drags or
    /// deletes the selection. The GraphElementsManager keeps the selection and the drags of all curves together.
    /// </summary>
    public class GraphInterfaceEntry : DataViewEntry<TimeCurveContainer>
    {
        public event EventHandler onSelectSingleKeyInThisEntry;
        public event EventHandler<GraphKey> onSelectedKeyAdded;
        public event EventHandler<GraphKey> onSelectedKeyRemoved;
        public event EventHandler<GraphKeyDragEventArgs> onKeyStartDragging;
        public event EventHandler<GraphKeyDragEventArgs> onKeyDragging;
        public event EventHandler<GraphKeyDragEventArgs> onKeyEndDragging;

        private readonly List<GraphKey> _selectedKeys = new List<GraphKey>();
        /// <summary>
        /// Each selected key's time and value when the drag started; offsets are always applied to
        /// these, not to the previous position.
        /// </summary>
        private readonly Dictionary<GraphKey, (TimeLong time, float value)> _dragStart = new Dictionary<GraphKey, (TimeLong, float)>();

        public IReadOnlyList<GraphKey> selectedKeys => _selectedKeys;
        public bool bezierHandlesVisible { get; private set; } = true;

        protected override string ViewName => value.name;

        /// <summary>A click on the key at <paramref name="keyIndex"/>: alone it replaces every selection, with <paramref name="addToSelection"/> it toggles the key.</summary>
        public void SelectKey(int keyIndex, bool addToSelection)
        {
            var time = value.curve.GetKeyTime(keyIndex);
            // Selected keys are matched by time, so a key found here is the clicked one even if
            // curve indices have shifted.
            var selected = _selectedKeys.FirstOrDefault(k => k.time == time);
            if (addToSelection && selected != null)
            {
                RemoveFromSelection(selected);
                return;
            }
            if (!addToSelection)
            {
                DeselectAllKeys();
                selected = null;
                onSelectSingleKeyInThisEntry?.Invoke(this, EventArgs.Empty);
            }
            if (selected == null)
            {
                var key = new GraphKey(time);
                _selectedKeys.Add(key);
                onSelectedKeyAdded?.Invoke(this, key);
            }
        }

        public void DeselectAllKeys()
        {
            // Iterates a copy because RemoveFromSelection removes from the list being walked.
            foreach (var key in _selectedKeys.ToList())
            {
                RemoveFromSelection(key);
            }
        }

        public void DeleteSelectedKeys()
        {
            foreach (var key in _selectedKeys.ToList())
            {
                // Indices shift after each RemoveKeyAt, so every key's index is looked up again by
                // its time.
                var index = IndexOf(key.time);
                if (index >= 0)
                {
                    value.curve.RemoveKeyAt(index);
                }
                RemoveFromSelection(key);
            }
        }

        public void SetBezierHandleVisibility(bool visible)
        {
            bezierHandlesVisible = visible;
        }

        /// <summary>The user's drag of a selected key, told to every curve so that all selections move together.</summary>
        public void DragSelectedKeys(TimeLong timeOffset, float valueOffset, bool isStart, bool isEnd)
        {
            // One call with both isStart and isEnd raises all three events, in the order start,
            // drag, end.
            var args = new GraphKeyDragEventArgs(timeOffset, valueOffset);
            if (isStart)
            {
                onKeyStartDragging?.Invoke(this, args);
            }
            onKeyDragging?.Invoke(this, args);
            if (isEnd)
            {
                onKeyEndDragging?.Invoke(this, args);
            }
        }

        public void CommandStartKeyDragging()
        {
            _dragStart.Clear();
            // Only float curves record start values; for other curves nothing is recorded and
            // later moves change nothing.
            if (value.curve is FloatCurve curve)
            {
                foreach (var key in _selectedKeys)
                {
                    var index = IndexOf(key.time);
                    if (index >= 0)
                    {
                        _dragStart[key] = (key.time, curve.GetKeyValue(index));
                    }
                }
            }
        }

        /// <summary>Puts each dragged key at its place when the drag started plus the drag's offset.</summary>
        public void MoveSelectedKeys(GraphKeyDragEventArgs e)
        {
            if (!(value.curve is FloatCurve curve))
            {
                return;
            }
            // All dragged keys are removed before any is added back. With keys at 10 and 20 and an
            // offset of +10, adding the first at 20 before removing the second would let the
            // lookup of 20 find and remove the newly moved key instead.
            foreach (var pair in _dragStart)
            {
                var index = IndexOf(pair.Key.time);
                if (index >= 0)
                {
                    curve.RemoveKeyAt(index);
                }
            }
            foreach (var pair in _dragStart)
            {
                // The selection's key takes the new time, so the next move and the selection still
                // find it; an offset of 5 followed by 8 leaves a key started at 10 at 18.
                pair.Key.time = pair.Value.time + e.timeOffset;
                curve.AddKey(pair.Key.time, pair.Value.value + e.valueOffset);
            }
        }

        public void CommandEndKeyDragging()
        {
            _dragStart.Clear();
        }

        private void RemoveFromSelection(GraphKey key)
        {
            _selectedKeys.Remove(key);
            onSelectedKeyRemoved?.Invoke(this, key);
        }

        private int IndexOf(TimeLong time)
        {
            // Linear scan for an exact time match; -1 means the curve has no key at that time.
            for (int i = 0; i < value.curve.keyCount; i++)
            {
                if (value.curve.GetKeyTime(i) == time)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
