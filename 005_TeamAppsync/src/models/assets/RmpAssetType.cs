/*
 * Kinds an RmpAsset can have: E_actor, E_character or E_clip.
 */
namespace GarmeDor.models.assets
{
    public enum RmpAssetType
    {
        E_actor,
        E_character,
        E_clip
    }
}
