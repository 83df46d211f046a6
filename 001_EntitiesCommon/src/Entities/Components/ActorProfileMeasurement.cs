using Entities.Helper;

namespace Entities.Components
{
    /// <summary>A body measurement the user can enter in an actor profile: which one, its label, and whether it must be given.</summary>
    public class ActorProfileMeasurement
    {
        public ActorProfileMeasurement(ActorProfileHelper.Dimension dimension, string displayName)
        {
            Dimension = dimension;
            DisplayName = displayName;
        }

        public ActorProfileHelper.Dimension Dimension { get; }

        public string DisplayName { get; }

        public bool IsRequired => ActorProfileHelper.IsRequired(Dimension);
    }
}
