namespace JalvorixSession.models
{
    public enum AssetState
    {
        Available,
        InCart,
        Purchased
    }
}
