/*
 * Changes the filters of an actor clip's body layer, edits its foot-lock curves and changes its
 * face capture configuration, each as an undoable step in the scene's history. The filter setters
 * find the constraint and hand its old value, new value and setter to SetFilterUndoable, which
 * refreshes the whole body layer on both do and undo. Foot-lock curve edits all go through
 * EditBoolCurves, which runs one command over several curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Layers;
using Entities.Animation.Constraints;
using EntitiesUserFunctions.Commands;
using Serilog;
using StudioRuntimes.TransformHandles;

namespace StudioRuntimes
{
    public partial class StudioScene
    {
        /// <summary>
        /// Throws when the clip has no body layer or its action has no locomotion constraint, so
        /// callers never get null.
        /// </summary>
        private static LocomotionConstraint GetLocomotion(IActorClip clip) =>
            clip.GetBodyLayer()?.action.GetFirstConstraintByType<LocomotionConstraint>()
            ?? throw new InvalidOperationException($"{clip.name} has no locomotion filter");

        public void RequestSetLocomotionFilter(IActorClip clip, bool enable)
        {
            var locomotion = GetLocomotion(clip);
            // The old value is read now, so undo restores what was set before this call.
            SetFilterUndoable(clip, locomotion.enabled, enable, value => locomotion.enabled = value);
        }

        public void SetActiveSnapSpacing(IActorClip clip, bool enable)
        {
            var locomotion = GetLocomotion(clip);
            SetFilterUndoable(clip, locomotion.snapSpacing, enable, value => locomotion.snapSpacing = value);
        }

        public void SetKneePopFilterState(IActorClip clip, bool enable)
        {
            var locomotion = GetLocomotion(clip);
            SetFilterUndoable(clip, locomotion.kneePopFilter, enable, value => locomotion.kneePopFilter = value);
        }

        public void SetTreadmillConstraint(IActorClip clip, bool enable, ILogger logger) => SetBodyConstraint<TreadmillConstraint>(clip, enable, logger);

        public void SetToeBendConstraint(IActorClip clip, bool enable, ILogger logger) => SetBodyConstraint<ToeBendConstraint>(clip, enable, logger);

        private void SetBodyConstraint<T>(IActorClip clip, bool enable, ILogger logger) where T : BaseConstraint
        {
            var constraint = clip.GetBodyLayer()?.action.GetFirstConstraintByType<T>();
            if (constraint == null)
            {
                // A missing treadmill or toe-bend constraint is only logged, and the logger may be
                // null; no step is added to the history. The locomotion setters throw instead.
                logger?.Warning("{Clip} has no {Constraint} to set", clip.name, typeof(T).Name);
                return;
            }

            SetFilterUndoable(clip, constraint.enabled, enable, value => constraint.enabled = value);
        }

        /// <summary>Sets a body filter as an undoable step; do and undo raise the body layer's change, so views of the clip refresh.</summary>
        private void SetFilterUndoable(IActorClip clip, bool oldValue, bool newValue, Action<bool> set)
        {
            // Every caller has already found a constraint on this layer, so it is not null. The
            // layer is captured once and refreshed over its full range after each set.
            var body = clip.GetBodyLayer();
            SetUndoable(oldValue, newValue, value =>
            {
                set(value);
                body.RequestChange(body.range);
            });
        }

        public IFloatChangeHandle RequestHandleForStepHeightChange(IActorClip clip)
        {
            var locomotion = GetLocomotion(clip);
            var body = clip.GetBodyLayer();
            // The handle writes stepHeight directly while dragging, and only its commit adds an
            // undo step. That step's do and undo both refresh the body layer.
            return new FloatChangeHandle(() => locomotion.stepHeight, value => locomotion.stepHeight = value, _history, () => body.RequestChange(body.range));
        }

        /// <summary>Applies key edits to a bool curve (foot locks) as one undoable step.</summary>
        public void EditBoolCurve(AnimationAction action, FloatCurve curve, List<EditCurveOperation> operations) =>
            EditBoolCurves(new[] { (curve, operations) });

        /// <summary>Applies key edits to bool curves as one undoable step; a curve without edits is left out.</summary>
        private void EditBoolCurves(IEnumerable<(FloatCurve curve, List<EditCurveOperation> operations)> curveEdits)
        {
            // Null or empty operation lists are dropped, so each operations[0] read below has an
            // element. With nothing left, no command runs.
            var edits = curveEdits.Where(e => e.operations?.Count > 0).ToList();
            if (edits.Count == 0)
                return;

            // Each do fills this with what Apply returns, and undo applies those lists back. A
            // redo fills it again.
            var undos = new List<EditCurveOperation>[edits.Count];
            _history.Execute(new DelegateCommand(
                () =>
                {
                    for (var i = 0; i < edits.Count; i++)
                    {
                        undos[i] = edits[i].curve.Apply(edits[i].operations);
                        // The change is raised at the first operation's time. For a revert of a
                        // curve with keys, that is the time of its first old key.
                        edits[i].curve.RaiseChangeRequested(edits[i].operations[0].time);
                    }
                },
                () =>
                {
                    // Curves are undone in reverse order: for left and right feet, the right is
                    // undone first.
                    for (var i = edits.Count - 1; i >= 0; i--)
                    {
                        edits[i].curve.Apply(undos[i]);
                        edits[i].curve.RaiseChangeRequested(edits[i].operations[0].time);
                    }
                }));
        }

        /// <summary>Puts both feet's lock curves back to the generated ones, as one undoable step.</summary>
        public void RevertLocomotionFootLocks(BaseLayer layer)
        {
            // For each foot, the edits remove every current key and then set each key of the
            // generated curve. For example, 3 current keys and 2 generated ones give 5 operations.
            layer.GenerateLocomotionCurves(out var left, out var right);
            var edits = new List<(FloatCurve curve, List<EditCurveOperation> operations)>();
            foreach (var (curve, foot) in new[] { ((FloatCurve)left, BaseLayer.LeftFoot), ((FloatCurve)right, BaseLayer.RightFoot) })
            {
                var generated = layer.GetGeneratedFootLockCurve(foot);
                var operations = Enumerable.Range(0, curve.keyCount)
                    .Select(i => new EditCurveOperation(EditCurveOperation.OperationType.RemoveKey, curve.GetKeyTime(i)))
                    .Concat(Enumerable.Range(0, generated.keyCount)
                        .Select(i => new EditCurveOperation(EditCurveOperation.OperationType.SetKey, generated.GetKeyTime(i), generated.GetKeyValue(i))))
                    .ToList();
                edits.Add((curve, operations));
            }

            EditBoolCurves(edits);
        }

        public void ChangeFaceCaptureConfiguration(IActorClip clip, FaceCorrectionConfiguration configuration)
        {
            // Throws when the clip has no face layer or no face capture constraint.
            var face = clip.GetFaceLayer()?.action.GetFirstConstraintByType<FaceCaptureConstraint>()
                       ?? throw new InvalidOperationException($"{clip.name} has no face layer");
            // Both are new objects built before the command runs. Do and undo copy from them, not
            // from face.Configuration, which CopyFrom changes.
            var before = new FaceCorrectionConfiguration(face.Configuration);
            var after = new FaceCorrectionConfiguration(configuration);
            _history.Execute(new DelegateCommand(
                () => face.Configuration.CopyFrom(after),
                () => face.Configuration.CopyFrom(before)));
        }
    }
}
