/*
 * Holds data for one store product, built by IAPSystem.OnInitialized from the product's definition
 * and metadata.
 */
namespace DaldeVan.IAP
{
    public class MarketItem
    {
        public string Id;
        /// <summary>
        /// Holds the store-specific id; the definition id goes in Id.
        /// </summary>
        public string ProductId;
        public string MarketTitle;
        public string MarketStringAndCurrency;
        public decimal MarketPrice;

        public MarketItem(string id, string productId, string marketTitle, string marketStringAndCurrency, decimal marketPrice)
        {
            Id = id;
            ProductId = productId;
            MarketTitle = marketTitle;
            MarketStringAndCurrency = marketStringAndCurrency;
            MarketPrice = marketPrice;
        }
    }
}
