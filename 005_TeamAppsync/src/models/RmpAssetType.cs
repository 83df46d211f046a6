namespace GarmeDor.models
{
    public enum RmpAssetType
    {
        E_actor,
        E_character,
        E_clip
    }
}
