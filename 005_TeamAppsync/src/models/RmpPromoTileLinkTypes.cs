using System.ComponentModel;

namespace GarmeDor.models
{
    /// <summary>Where a promo tile's link leads; the description is the link's prefix.</summary>
    public enum RmpPromoTileLinkTypes
    {
        [Description("jalvorix://")] JalvorixAppDeeplink,
        [Description("https://")] WebUrl
    }
}
