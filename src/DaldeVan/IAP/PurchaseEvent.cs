/*
 * Event data for IAPSystem's purchase events, carrying the fields of one validated receipt.
 */
using System;

namespace DaldeVan.IAP
{
    public class PurchaseEvent : EventArgs
    {
        public PurchaseEvent(string productId, DateTime purchaseDate, string transactionId, string state, string purchaseToken)
        {
            ProductId = productId;
            PurchaseDate = purchaseDate;
            TransactionId = transactionId;
            State = state;
            PurchaseToken = purchaseToken;
        }

        public string ProductId { get; private set; }
        public DateTime PurchaseDate { get; private set; }
        public string TransactionId { get; private set; }
        /// <summary>
        /// State and PurchaseToken come from Google Play receipts; for other receipts IAPSystem
        /// passes null for both.
        /// </summary>
        public string State { get; private set; }
        public string PurchaseToken { get; private set; }
    }
}
