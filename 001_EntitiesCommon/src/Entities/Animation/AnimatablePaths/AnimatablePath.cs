namespace Entities.Animation.AnimatablePaths
{
    /// <summary>An animated value inside an animatable entity: the bone (entity name, empty for the animatable itself) and the property.</summary>
    public class AnimatablePath
    {
        public AnimatablePath(string boneName, string property)
        {
            this.boneName = boneName ?? string.Empty;
            this.property = property;
        }

        public string boneName { get; }
        public string property { get; }

        public static AnimatablePath Parse(string path)
        {
            var separator = path.LastIndexOf('/');
            return new AnimatablePath(separator < 0 ? string.Empty : path.Substring(0, separator), path.Substring(separator + 1));
        }

        public override string ToString() => $"{boneName}/{property}";
    }
}
