using System;
using Entities.Extensions;

namespace GarmeDor.models
{
    /// <summary>A dashboard promotion tile, linking into the app or to a web page.</summary>
    public class RmpPromoTile
    {
        public string Link { get; set; }

        /// <summary>The kind of link, told by its prefix.</summary>
        public RmpPromoTileLinkTypes GetLinkType()
        {
            foreach (RmpPromoTileLinkTypes linkType in Enum.GetValues(typeof(RmpPromoTileLinkTypes)))
            {
                if (Link != null && Link.StartsWith(linkType.GetDescription(), StringComparison.OrdinalIgnoreCase))
                {
                    return linkType;
                }
            }
            throw new FormatException($"Unknown kind of promo tile link: {Link}");
        }
    }
}
