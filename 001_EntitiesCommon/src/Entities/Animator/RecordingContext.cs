using GarmeDor.models.ValueObjects;

namespace Entities.Animator
{
    /// <summary>What the user asked of a recording: the clip's name and the folder it goes into.</summary>
    public class RecordingContext
    {
        public string CustomClipName { get; set; }
        public FolderId FolderId { get; set; }
    }
}
