/*
 * Plain data for a subscription product, with Price kept as a string.
 */
namespace Veltelio
{
    public class SubscriptionProduct
    {
        public string ProductId { get; set; }

        public string Description { get; set; }

        public int DurationMonths { get; set; }

        public string Price { get; set; }
    }
}
