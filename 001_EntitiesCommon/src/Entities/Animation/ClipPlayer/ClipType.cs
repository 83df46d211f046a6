/*
 * Kinds of clip player the timeline plays, as IClipPlayer.clipType reports.
 */
namespace Entities.Animation.ClipPlayer
{
    public enum ClipType
    {
        Single,
        Blend,
        AniMate
    }
}
