namespace Entities.Exporters
{
    /// <summary>The name of the exported file's root node.</summary>
    public enum ExportRootNodeNaming
    {
        [ExportOption("Actor name", false, "The root node carries the actor's name")] ActorName,
        [ExportOption("Clip name", true, "The root node carries the clip's name")] ClipName,
        [ExportOption("Root", true, "The root node is called Root")] Root
    }
}
