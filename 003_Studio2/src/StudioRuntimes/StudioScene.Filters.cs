using System;
using Entities.Animation;
using Entities.Animation.Constraints;
using EntitiesUserFunctions.Commands;
using Serilog;
using StudioRuntimes.TransformHandles;

namespace StudioRuntimes
{
    public partial class StudioScene
    {
        private static LocomotionConstraint GetLocomotion(IActorClip clip) =>
            clip.GetBodyLayer()?.action.GetFirstConstraintByType<LocomotionConstraint>()
            ?? throw new InvalidOperationException($"{clip.name} has no locomotion filter");

        public void RequestSetLocomotionFilter(IActorClip clip, bool enable)
        {
            var locomotion = GetLocomotion(clip);
            SetUndoable(locomotion.enabled, enable, value => locomotion.enabled = value);
        }

        public void SetActiveSnapSpacing(IActorClip clip, bool enable)
        {
            var locomotion = GetLocomotion(clip);
            SetUndoable(locomotion.snapSpacing, enable, value => locomotion.snapSpacing = value);
        }

        public void SetKneePopFilterState(IActorClip clip, bool enable)
        {
            var locomotion = GetLocomotion(clip);
            SetUndoable(locomotion.kneePopFilter, enable, value => locomotion.kneePopFilter = value);
        }

        public void SetTreadmillConstraint(IActorClip clip, bool enable, ILogger logger) => SetBodyConstraint<TreadmillConstraint>(clip, enable, logger);

        public void SetToeBendConstraint(IActorClip clip, bool enable, ILogger logger) => SetBodyConstraint<ToeBendConstraint>(clip, enable, logger);

        private void SetBodyConstraint<T>(IActorClip clip, bool enable, ILogger logger) where T : BaseConstraint
        {
            var constraint = clip.GetBodyLayer()?.action.GetFirstConstraintByType<T>();
            if (constraint == null)
            {
                logger?.Warning("{Clip} has no {Constraint} to set", clip.name, typeof(T).Name);
                return;
            }

            SetUndoable(constraint.enabled, enable, value => constraint.enabled = value);
        }

        public IFloatChangeHandle RequestHandleForStepHeightChange(IActorClip clip)
        {
            var locomotion = GetLocomotion(clip);
            return new FloatChangeHandle(() => locomotion.stepHeight, value => locomotion.stepHeight = value, _history);
        }

        public void ChangeFaceCaptureConfiguration(IActorClip clip, FaceCorrectionConfiguration configuration)
        {
            var face = clip.GetFaceLayer()?.action.GetFirstConstraintByType<FaceCaptureConstraint>()
                       ?? throw new InvalidOperationException($"{clip.name} has no face layer");
            var before = new FaceCorrectionConfiguration(face.Configuration);
            var after = new FaceCorrectionConfiguration(configuration);
            _history.Execute(new DelegateCommand(
                () => face.Configuration.CopyFrom(after),
                () => face.Configuration.CopyFrom(before)));
        }
    }
}
