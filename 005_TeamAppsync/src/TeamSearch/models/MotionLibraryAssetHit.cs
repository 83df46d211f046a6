/*
 * A plain data holder for one search hit, with one property per field of the hit. The property
 * names are the hit's snake_case field names, so the object can be filled by name. The empty
 * constructor builds an unset object whose properties are then set one by one, and the full
 * constructor sets every property at once from the parameter of the same name.
 */
using System.Collections.Generic;

namespace TeamSearch.models
{
    /// <summary>One motion-library asset as the search index returns it.</summary>
    public class MotionLibraryAssetHit
    {
        public string objectID { get; set; }
        public string title { get; set; }
        public string banner_url { get; set; }
        public List<string> categories { get; set; }
        public List<string> sub_categories { get; set; }
        public string publisher { get; set; }
        public string actor_gender { get; set; }
        public bool is_looping { get; set; }
        public string price_tier { get; set; }
        public int price_usd { get; set; }
        public int price_eur { get; set; }
        public int fps { get; set; }
        public List<string> custom_tags { get; set; }
        public int start_frame { get; set; }
        public int end_frame { get; set; }
        public double created_at { get; set; }
        public double updated_at { get; set; }

        /// <summary>
        /// Lists stay null and numbers zero until set; a default of null or 0 means the field was
        /// never given, not that it was empty.
        /// </summary>
        public MotionLibraryAssetHit()
        {
        }

        /// <summary>
        /// Lists are stored as given, not copied, so a later change to the caller's list also shows
        /// in this hit.
        /// </summary>
        public MotionLibraryAssetHit(string objectID, string title, string banner_url, List<string> categories, List<string> sub_categories,
            string publisher, string actor_gender, bool is_looping, string price_tier, int price_usd, int price_eur, int fps,
            List<string> custom_tags, int start_frame, int end_frame, double created_at, double updated_at)
        {
            this.objectID = objectID;
            this.title = title;
            this.banner_url = banner_url;
            this.categories = categories;
            this.sub_categories = sub_categories;
            this.publisher = publisher;
            this.actor_gender = actor_gender;
            this.is_looping = is_looping;
            this.price_tier = price_tier;
            this.price_usd = price_usd;
            this.price_eur = price_eur;
            this.fps = fps;
            this.custom_tags = custom_tags;
            this.start_frame = start_frame;
            this.end_frame = end_frame;
            this.created_at = created_at;
            this.updated_at = updated_at;
        }
    }
}
