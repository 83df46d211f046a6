/*
 * One order line, holding nothing but the ordered item's id.
 */
namespace GarmeDor.models
{
    public class RmpOrderItem
    {
        public string id { get; set; }
    }
}
