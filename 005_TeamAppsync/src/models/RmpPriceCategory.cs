/*
 * A price category: its id and a whole-number price in USD.
 */
namespace GarmeDor.models
{
    public class RmpPriceCategory
    {
        public string id { get; set; }
        public int price_usd { get; set; }
    }
}
