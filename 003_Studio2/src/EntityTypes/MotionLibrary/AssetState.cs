/*
 * A motion library asset's state: available, in cart, or purchased.
 */
namespace EntityTypes.MotionLibrary
{
    public enum AssetState
    {
        Available,
        InCart,
        Purchased
    }
}
