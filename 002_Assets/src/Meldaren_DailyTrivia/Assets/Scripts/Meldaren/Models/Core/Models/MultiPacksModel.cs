/*
 * Keeps the catalogue of multi-packs and the subset the user owns, and tracks the pack picked for
 * purchase together with its downloaded button texture. LoadMultiPacks rebuilds both lists from
 * store items and the user's inventory. Listeners learn that a load has finished through
 * OnMultiPacksLoaded, and that a selection has finished through OnSelectMultiPackToPurchase. The
 * two sale helpers reorder or filter whatever list they are given.
 */
using System;
using System.Collections.Generic;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;


namespace Meldaren.Models
{
    public class MultiPacksModel : MonoBehaviour, IModel
    {
        #region variables

        public List<MultiPackData> MultiPacks;
        public List<MultiPackData> OwnedMultiPacks;
        public Action<List<MultiPackData>> OnMultiPacksLoaded;

        public MultiPackData CurrentMultiPack;
        public Texture2D CurrentMultiPackTexture;
        public Action OnSelectMultiPackToPurchase;

        public bool MultiPackSelected;

        #endregion

        #region Init

        /// <summary>
        /// Completes at once and never calls OnInitFailed; nothing is set up here, so the lists
        /// stay as they are until LoadMultiPacks runs.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        #endregion
        
        #region Multipacks

        public void LoadMultiPacks(UserInventory userInventory, List<MultiPackItem> multiPackItems)
        {
            // Both lists are replaced rather than cleared, so a reference taken from an earlier
            // load keeps its old contents.
            MultiPacks = new List<MultiPackData>();
            OwnedMultiPacks = new List<MultiPackData>();

            foreach (var multiPackItem in multiPackItems)
            {
                MultiPacks.Add(multiPackItem.Data);
                
                // An active subscription counts every pack as owned, whatever OwnedPackages holds.
                if (userInventory.OwnedPackages.Exists(id => id == multiPackItem.Id) ||
                    userInventory.IsSubscriptionActive)
                {
                    OwnedMultiPacks.Add(multiPackItem.Data);
                }

                // Reads the third price entry, so each item needs at least three prices. Stripping
                // the prefix turns an Iap value such as product_tier5 into 5, which is stored as a
                // string.
                var bananasPrice = multiPackItem.Prices[2].Iap;
                bananasPrice = bananasPrice.Replace("product_tier", string.Empty);
                multiPackItem.Data.AmountIndex = bananasPrice;
            }

            OnMultiPacksLoaded?.Invoke(MultiPacks);
        }

        public bool IsOwned(MultiPackData multiPackData)
        {
            // Matches by Id, not by reference, against the list built by the most recent
            // LoadMultiPacks call.
            return OwnedMultiPacks.Exists(owned => owned.Id == multiPackData.Id);
        }

        public void SelectMultiPackToPurchase(MultiPackData multiPackData)
        {
            CurrentMultiPack = multiPackData;
            // The callback fires even when the download yields null, and in that case the previous
            // texture is kept. A non-null texture first destroys the old one, so only one
            // downloaded texture is held at a time.
            StartCoroutine(multiPackData.ButtonImagePath.GetRemoteTexture((Texture2D texture) =>
            {
                if (texture != null)
                {
                    if (CurrentMultiPackTexture != null)
                    {
                        Debug.Log("Deallocating current multipack texture.");
                        Destroy(CurrentMultiPackTexture);
                        CurrentMultiPackTexture = null;
                    }
                    CurrentMultiPackTexture = texture;
                }
                OnSelectMultiPackToPurchase?.Invoke();
            }));
        }


        public List<MultiPackData> SortSaleFirst(List<MultiPackData> multiPacks)
        {
            // OrderBy is stable, so sale packs come first and both groups keep their input order;
            // the input list itself is left unchanged.
            return multiPacks.OrderBy(multiPack => multiPack.IsSaleActivated ? 0 : 1).ToList();
        }
        public List<MultiPackData> GetOnSale(List<MultiPackData> multiPacks)
        {
            return multiPacks.Where(multiPack => multiPack.IsSaleActivated).ToList();
        }


        #endregion

    }
}
