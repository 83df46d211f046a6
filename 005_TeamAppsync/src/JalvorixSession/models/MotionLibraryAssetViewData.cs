/*
 * Turns a search hit into the view data the library and cart lists show. The hit's fields are
 * copied into a MolibAssetMetaData, with defaults for missing values, and the banner URL is kept
 * as the thumbnail. Cart lines never seen in a search reach it through a hit that
 * MotionLibraryManager builds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GarmeDor.models.ValueObjects;
using TeamSearch.models;

namespace JalvorixSession.models
{
    /// <summary>A motion-library asset as the library, the cart and the tracking show it.</summary>
    public class MotionLibraryAssetViewData
    {
        public enum MoLibAssetPriceCategories
        {
            Free,
            Standard,
            Premium
        }

        public class MolibAssetMetaData
        {
            public string asset_id;
            public string title;
            public string publisher;
            public string actor_gender;
            public MoLibAssetPriceCategories price_tier;
            public int price_usd;
            public int price_eur;
            public bool is_looping;
            public int fps;
            public int start_frame;
            public int end_frame;
            public int loop_frame_start;
            public int loop_frame_end;
            public DateTime created_at;
            public DateTime updated_at;
            public List<string> categories;
            public List<string> sub_categories;
            public List<string> basic_motions;
            public List<string> custom_tags;
        }

        public MolibAssetMetaData molibAssetMetaData { get; }

        /// <summary>
        /// A new AssetId is built from the id on each read.
        /// </summary>
        public AssetId assetId => new AssetId(molibAssetMetaData.asset_id);
        public string name => molibAssetMetaData.title;
        public string thumbnailUrl { get; }

        public MotionLibraryAssetViewData(MotionLibraryAssetHit hit)
        {
            thumbnailUrl = hit.banner_url;
            molibAssetMetaData = new MolibAssetMetaData
            {
                asset_id = hit.objectID,
                title = hit.title,
                publisher = hit.publisher,
                actor_gender = hit.actor_gender,
                price_tier = Enum.TryParse(hit.price_tier, true, out MoLibAssetPriceCategories tier) ? tier : MoLibAssetPriceCategories.Free,
                price_usd = hit.price_usd,
                price_eur = hit.price_eur,
                is_looping = hit.is_looping,
                fps = hit.fps,
                start_frame = hit.start_frame,
                end_frame = hit.end_frame,
                loop_frame_start = hit.start_frame,
                loop_frame_end = hit.end_frame,
                created_at = DateTime.FromOADate(hit.created_at),
                updated_at = DateTime.FromOADate(hit.updated_at),
                categories = hit.categories ?? new List<string>(),
                sub_categories = hit.sub_categories ?? new List<string>(),
                basic_motions = new List<string>(),
                custom_tags = hit.custom_tags ?? new List<string>()
            };
        }

        /// <summary>The price in whole US dollars, as the cart shows it after a "$".</summary>
        public string GetPriceString()
        {
            // Formatted with the invariant culture so the text does not depend on the machine's
            // culture; 15 gives "15".
            return molibAssetMetaData.price_usd.ToString(CultureInfo.InvariantCulture);
        }
    }
}
