using Entities.Helper;

namespace Entities.Components
{
    /// <summary>Something holding actor measurements (an actor's profile or a preset).</summary>
    public interface IHaveActorDimensions
    {
        /// <summary>The measurement in metres; when <paramref name="isAutoset"/> it is derived from the height and negative.</summary>
        float GetDimensionValue(ActorProfileHelper.Dimension dimension, out bool isAutoset);

        void GetMinimumMaximum(ActorProfileHelper.Dimension dimension, out float min, out float max);

        void SetDimension(ActorProfileHelper.Dimension dimension, float value);
    }
}
