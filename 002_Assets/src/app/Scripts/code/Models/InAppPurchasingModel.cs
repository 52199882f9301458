/*
 * Wraps Unity IAP and Unity Gaming Services to buy consumable products, and reports progress
 * through Action fields. InitializeUnityGameServices starts Unity Services, registers each product
 * SKU as a consumable and hands this object to UnityPurchasing. Its OnInitialized callback then
 * stores the store controller and marks the model ready. A Buy method records the item and user
 * and starts the store purchase. The store then calls ProcessPurchase, which reports the purchase
 * to the server through ApiModel and confirms the store transaction only after the server answers
 * successfully; cancellations and failures arrive through the OnPurchaseFailed overloads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.Purchasing;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using Data;

namespace Meldaren.Models
{
    public class InAppPurchasingModel : MonoBehaviour, IModel, IDetailedStoreListener
    {
        public ApiModel ApiModel;
        
        public Action OnPurchaseStarted;
        public Action<Product> OnPurchaseProductCompleted;
        public Action OnPurchaseProductCancelled;
        public Action<string> OnPurchaseProductFailed;
        
        public ProductsCatalogue ProductsCatalogue;
        
        /// <summary>
        /// Null until OnInitialized runs; the Buy methods use it without a check, so IsInitialised
        /// must be true before any purchase starts.
        /// </summary>
        private IStoreController m_StoreController;
        /// <summary>
        /// Passed to Unity Services as the environment name.
        /// </summary>
        private string environment = "production";
            
        public Action OnUnityServiceInitialized;
        
        /// <summary>
        /// The item of the purchase in progress, set by BuyCategory and BuyMultiPack.
        /// ProcessPurchase reads it to build the server request, and its runtime type picks the
        /// request's ItemType.
        /// </summary>
        private ShopItemData CurrentPurchaseItem;
        private UserData userData;
        private readonly string ItemTypeCategory = "category";
        private readonly string ItemTypeMultiPack = "package";

        private int userId;
        private int amount;

        /// <summary>
        /// Blocks a second initialization while the first still waits for the store callback; it is
        /// cleared by either store callback or by a caught exception.
        /// </summary>
        private bool isInitializing;
        public bool IsInitialised { get; private set; } 

        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }
        
        public async Task InitializeUnityGameServices(List<ProductData> products)
        {
            // A repeated call returns at once, so the product list passed in that call is not
            // registered.
            if (IsInitialised || isInitializing)
            {
                Debug.Log("[InAppPurchasingModel] Unity IAP already initialized or initializing, skipping");
                return;
            }

            isInitializing = true;

            Debug.Log("InitializeUnityGameServices");
            
            try
            {
                // Unity Services has to be initialized before Unity Purchasing, which is why this
                // is awaited ahead of the store setup.
                await UnityServices.InitializeAsync(new InitializationOptions()
                    .SetEnvironmentName(environment));

                // Initialize the Unity Purchasing service
                ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

                
                foreach (ProductData product in products)
                {
                    // Every product is registered as Consumable.
                    builder.AddProduct(product.Sku, ProductType.Consumable);
                }
                
                Debug.Log($"UnityPurchasing.Initialize");

                // Initialization finishes asynchronously, through OnInitialized or one of the
                // OnInitializeFailed overloads on this object.
                UnityPurchasing.Initialize(this, builder);

                // Fires as soon as store initialization has been requested, which can be before
                // OnInitialized sets IsInitialised.
                OnUnityServiceInitialized?.Invoke();
            }
            catch (Exception exception)
            {
                // Clearing the flag lets a later call try again.
                isInitializing = false;

                Debug.LogError($"InitializeUnityGameServices Failed with exception: {exception}");
            }
        }
                
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("In-App Purchasing successfully initialized");
            m_StoreController = controller;
            isInitializing = false;
            IsInitialised = true;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            isInitializing = false;
            Debug.Log($"In-App Purchasing initialize failed: {error}");
        }

        public void OnInitializeFailed(InitializationFailureReason error, string message)
        {
            isInitializing = false;
            Debug.Log($"In-App Purchasing initialize failed: {error}");
        }

        /// <summary>
        /// Returns null when the store is not ready or when no product matches the item's SKU.
        /// </summary>
        public Product GetProduct(ShopItemData itemData)
        {
            Product product = null;

            if (IsInitialised)
            {
                product = m_StoreController.products.WithID(itemData.GetSku());

                if (product != null)
                {
                    Debug.Log("Got Product : " + JsonConvert.SerializeObject(product));
                }
            }

            return product;
        }

        public void BuyCategory(CategoryData categoryData, UserData user)
        {
            Debug.Log($"BuyCategory: {categoryData.Category} {categoryData.Id}");
            Debug.Log("Initiate purchase for id: " + categoryData.Sku);

            CurrentPurchaseItem = categoryData;
            userData = user;
            
            m_StoreController.InitiatePurchase(categoryData.Sku);
            
            OnPurchaseStarted?.Invoke();
        }
        
        public void BuyMultiPack(MultiPackData multiPackData, UserData user)
        {
            Debug.Log($"BuyMultiPack: {multiPackData.Package} {multiPackData.Id} {multiPackData.Sku}");
            Debug.Log("Initiate purchase for sku: " + multiPackData.Sku);

            CurrentPurchaseItem = multiPackData;
            userData = user;
            
            m_StoreController.InitiatePurchase(multiPackData.Sku);
            
            OnPurchaseStarted?.Invoke();
        }

        public void BuyQuizbucks(string sku, int userId, int amount)
        {
            this.userId = userId;
            this.amount = amount;
            
            Debug.Log("Initiate purchase for id: " + sku);
            m_StoreController.InitiatePurchase(sku);
            
            OnPurchaseStarted?.Invoke();
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            Product product = args.purchasedProduct;
            
            if (product != null)
            {
                // The receipt is Unity IAP's JSON wrapper. Its Payload field carries the
                // store-specific receipt, and only a non-empty payload leads to a server call.
                string json = product.receipt;

                Debug.Log("Receipt Data " + json);

                JObject obj = JsonConvert.DeserializeObject<JObject>(json);
                string receiptPayload = obj.GetValue("Payload").ToString();
                
                // With no payload or no recorded item, nothing is sent and the transaction stays
                // pending.
                if (!string.IsNullOrEmpty(receiptPayload) && CurrentPurchaseItem != null)
                {
                    var setPurchaseRequest = new ApiModel.SetPurchaseRequest
                    {
                        UserId = userData.UserId,
                        ItemId = CurrentPurchaseItem.GetId()
                    };

                    // For any other item type ItemType stays unset, and the request is still sent.
                    if (CurrentPurchaseItem is CategoryData)
                    {
                        setPurchaseRequest.ItemType = ItemTypeCategory;
                    }
                    else if (CurrentPurchaseItem is MultiPackData)
                    {
                        setPurchaseRequest.ItemType= ItemTypeMultiPack;
                    }
                    else
                    {
                        Debug.LogError("Unknown purchase item type");
                    }
                    
                    // The store transaction is confirmed only in the success callback. A server
                    // error therefore leaves it pending, and the store can deliver it again later.
                    ApiModel.SetPurchase(setPurchaseRequest, (response) =>
                        {
                            Debug.Log("Set purchase status: " + response.Status);
                            
                            m_StoreController.ConfirmPendingPurchase(product);
                            
                            Debug.Log("Purchase Complete - Product: " + product.definition.id);
                            
                            OnPurchaseProductCompleted?.Invoke(product);
                        },
                        (error) =>
                        {
                            Debug.LogError("Purchase Failed - Product: " +  product.definition.id);

                            OnPurchaseProductFailed?.Invoke(error);
                        });
                }
            }

            // The result is Pending in every case; completion happens through
            // ConfirmPendingPurchase once the server has recorded the purchase.
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Both overloads treat a user cancellation as cancelled and any other reason as a failure;
        /// this overload builds its message from the reason alone.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.Log($"OnPurchaseFailed (basic): {failureReason}");

            if (failureReason == PurchaseFailureReason.UserCancelled)
            {
                OnPurchaseProductCancelled?.Invoke();
            }
            else
            {
                OnPurchaseProductFailed?.Invoke($"Purchase failed: {failureReason}");
            }
        }
        
        public void OnPurchaseFailed(Product product, PurchaseFailureDescription failureDescription)
        {
            Debug.Log($"OnPurchaseFailed (detailed): {failureDescription.reason} - {failureDescription.message}");

            if (failureDescription.reason == PurchaseFailureReason.UserCancelled)
            {
                OnPurchaseProductCancelled?.Invoke();
            }
            else
            {
                // The detailed overload passes on the store's own message text.
                OnPurchaseProductFailed?.Invoke(failureDescription.message.ToString());
            }
        }
    }
}
