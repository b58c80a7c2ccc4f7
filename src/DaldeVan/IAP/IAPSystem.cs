/*
 * Connects the game to Unity IAP and reports validated purchases. The constructor empties the
 * shared static tables, picks a receipt validator and calls UnityPurchasing.Initialize with this
 * object as listener. The store then calls OnInitialized, which keeps the controller and fills
 * MarketItems from the loaded products. Buy passes a product id to that controller, and the store
 * answers through ProcessPurchase, which checks the receipt locally and raises
 * EventSuccessPurchase or EventFailedPurchase, or through OnPurchaseFailed, which only logs. The
 * static Search methods read MarketItems and ButtonsPurchase, which all instances share.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Purchasing.Extension;

namespace DaldeVan.IAP
{
    public class IAPSystem : IStoreListener
    {
        public static readonly List<MarketItem> MarketItems = new List<MarketItem>();
        /// <summary>
        /// Keyed by MarketItem.Id; this class only clears and reads it.
        /// </summary>
        public static readonly Dictionary<string, ButtonBuy> ButtonsPurchase = new Dictionary<string, ButtonBuy>();

        private IStoreController _storeController;
        private IExtensionProvider _storeExtProvider;

        private bool _isGooglePlayStoreSelected;
        private bool _isAppleStoreSelected;

        private CrossPlatformValidator _validator;

        public IAPSystem(ConfigurationBuilder builder, CrossPlatformValidator validator)
        {
            Debug.Log("Initialize IAPSystem...");
            // OnInitialized only appends, so clearing here keeps products from an earlier instance
            // out of the new list.
            MarketItems.Clear();
            ButtonsPurchase.Clear();
            _isGooglePlayStoreSelected = Application.platform == RuntimePlatform.Android;
            // A null validator falls back to one built from the Google Play and Apple tangle data
            // and the app's bundle identifier.
            if (validator == null)
            {
                Debug.Log("Default validator apply to IAP");
                _validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
            }
            else
            {
                _validator = validator;
            }

            // Initialization is asynchronous: the store calls OnInitialized or OnInitializeFailed
            // later, so Buy must not run before OnInitialized has stored the controller.
            UnityPurchasing.Initialize(this, builder);
        }

        public static StandardPurchasingModule GetDefaultModule()
        {
            return StandardPurchasingModule.Instance();
        }

        public static ConfigurationBuilder GetDefaultBuilder(IPurchasingModule module)
        {
            return ConfigurationBuilder.Instance(module);
        }

        #region IStoreListener members

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _storeController = controller;
            _storeExtProvider = extensions;

            Debug.Log("Initializing IAP Items...");

            foreach (var product in _storeController.products.all)
            {
                Debug.Log("id: " + product.definition.id);
                Debug.Log("SpecificId: " + product.definition.storeSpecificId);
                Debug.Log("title: " + product.metadata.localizedTitle);
                Debug.Log("price: " + product.metadata.localizedPriceString);
                // Id takes definition.id while ProductId takes storeSpecificId; the Search methods
                // rely on this split.
                MarketItems.Add(new MarketItem(product.definition.id, product.definition.storeSpecificId, product.metadata.localizedTitle, product.metadata.localizedPriceString, product.metadata.localizedPrice));
            }
        }

        /// <summary>
        /// After this, MarketItems stays empty and _storeController stays null, so the Search
        /// methods return null and Buy throws a NullReferenceException.
        /// </summary>
        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("IAP OnInitializeFailed: " + error);
        }

        public event EventHandler<PurchaseEvent> EventSuccessPurchase;
        public event EventHandler<PurchaseEvent> EventFailedPurchase;

        /// <summary>
        /// Every path returns Complete, which tells Unity IAP the transaction is finished so it is
        /// not delivered again. A product without a receipt ends at once and raises no event.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            Debug.LogError("Process purchase...");
            if (!args.purchasedProduct.hasReceipt)
            {
                return PurchaseProcessingResult.Complete;
            }
            Debug.Log("metadata: " + args.purchasedProduct.metadata.localizedTitle + "; price: " + args.purchasedProduct.metadata.localizedPriceString + "; " + args.purchasedProduct.metadata.localizedDescription);
            Debug.Log("definition id: " + args.purchasedProduct.definition.id + "; " + args.purchasedProduct.definition.storeSpecificId);
            try
            {
                // A receipt that fails the check throws IAPSecurityException, handled by the catch
                // below.
                var result = _validator.Validate(args.purchasedProduct.receipt);

                Debug.Log("Receipt is valid. Contents:");
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    Debug.Log(productReceipt.productID);
                    Debug.Log(productReceipt.purchaseDate);
                    Debug.Log(productReceipt.transactionID);

                    // A Google Play receipt raises EventSuccessPurchase with its state and token
                    // and returns at once, so later receipts in the same result are not looked at.
                    // Any other receipt raises EventFailedPurchase with null state and token, and
                    // the loop goes on.
                    var google = productReceipt as GooglePlayReceipt;
                    Debug.Log("Google receipt is " + (google != null));
                    if (null != google)
                    {
                        Debug.Log(google.purchaseState);
                        
                        OnEventSuccessPurchase(new PurchaseEvent(productReceipt.productID, productReceipt.purchaseDate,
                            productReceipt.transactionID, google.purchaseState.ToString(), google.purchaseToken));

                        return PurchaseProcessingResult.Complete;
                    }
                    OnEventFailedPurchase(new PurchaseEvent(productReceipt.productID, productReceipt.purchaseDate,
                        productReceipt.transactionID, null, null));
                }
            }
            catch (IAPSecurityException e)
            {
                Debug.LogWarning("Invalid receipt, not unlocking content: " + e.Message);
                return PurchaseProcessingResult.Complete;
            }

            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Store-side failures such as a cancelled purchase only reach this log;
        /// EventFailedPurchase is not raised here.
        /// </summary>
        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.LogError("Purchase failed...");
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                product.definition.storeSpecificId, failureReason));
        }

        #endregion

        /// <summary>
        /// The result arrives later through ProcessPurchase or OnPurchaseFailed, not as a return
        /// value.
        /// </summary>
        public void Buy(string productId)
        {
            Debug.Log("Send buy:" + productId);
            _storeController.InitiatePurchase(productId);
        }

        /// <summary>
        /// Scans by MarketItem.Id and returns the first match. A null or empty id logs an error
        /// and, like no match, returns null.
        /// </summary>
        public static MarketItem SearchMarketItem(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                for (int i = 0; i < MarketItems.Count; i++)
                {
                    if (MarketItems[i].Id.Equals(id))
                        return MarketItems[i];
                }
            }
            else
            {
                Debug.LogError("SearchMarketItem id is null");
            }
            return null;
        }

        public static MarketItem SearchMarketItemBySpecificId(string specificId)
        {
            for (int i = 0; i < MarketItems.Count; i++)
            {
                if (MarketItems[i].ProductId.Equals(specificId))
                    return MarketItems[i];
            }
            return null;
        }

        /// <summary>
        /// Maps a store-specific id to its buy button in two steps: find the MarketItem by
        /// ProductId, then index ButtonsPurchase by that item's Id. The loop has no break, so with
        /// duplicate ProductIds the last match wins. No match returns null, but a matched item with
        /// no registered button makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static ButtonBuy SearchButton(string specificId)
        {
            ButtonBuy button = null;
            MarketItem marketItem = null;

            for (int i = 0; i < MarketItems.Count; i++)
            {
                if (MarketItems[i].ProductId.Equals(specificId))
                    marketItem = MarketItems[i];
            }
            if (marketItem != null)
            {
                button = ButtonsPurchase[marketItem.Id];
            }
            return button;
        }

        protected void OnEventSuccessPurchase(PurchaseEvent e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            var handler = EventSuccessPurchase; if (handler != null) handler(this, e);
        }

        protected virtual void OnEventFailedPurchase(PurchaseEvent e)
        {
            var handler = EventFailedPurchase; if (handler != null) handler(this, e);
        }
    }
}
