/*
 * Loads the shop catalogue and sells gem packs through Unity IAP. A catalogue given to
 * UpdateShopItems keeps metal items as they are, prefixes gem product ids and registers those ids
 * as consumables. When store setup succeeds, OnInitialized fills each purchasable gem item's title
 * and price from store metadata, and InitShopList then publishes the metal items plus those gem
 * items as the shop. Promo items count down each frame, and one reaching zero asks the server for
 * a fresh list. Receipts from purchases are unpacked and sent to the server together with
 * analytics data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class IAPController : MonoBehaviour, IStoreListener
{
    public static IAPController Instance;
    /// <summary>
    /// Raised by InitShopList each time the list is rebuilt, including after a failed store setup.
    /// </summary>
    public Action UpdateShopListEvent;
    /// <summary>
    /// Handed on to the server purchase call; nothing in this class invokes it.
    /// </summary>
    public Action<bool> PurchaseSeccessEvent;

    /// <summary>
    /// Holds the raw catalogue between UpdateShopItems and store setup, then only the items that
    /// reached itemList.
    /// </summary>
    ShopItem[] shopArray;
    /// <summary>
    /// Holds the same ShopItem objects as shopArray, so the countdown in Update is seen through
    /// GetPromoTime and by anything holding those items.
    /// </summary>
    ShopItem[] promoTimeItems;

    IStoreController controller;
    IExtensionProvider extensions;

    /// <summary>
    /// Gathers the items to show: metal items in UpdateShopItems, then purchasable gem items in
    /// OnInitialized.
    /// </summary>
    List<ShopItem> itemList = new List<ShopItem>();
    /// <summary>
    /// Set when a promo runs out, which halts the countdown until InitShopList builds the next
    /// list.
    /// </summary>
    bool havePromoTimeout = false;
    /// <summary>
    /// Only the first list built calls ShopListReady.
    /// </summary>
    bool isLogin = true;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        if (GameSparksManager.Instance != null)
        {
            GameSparksManager.Instance.GetShopList(null);
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Update()
    {
        if (havePromoTimeout || !CheckPromoTimeItem())
        {
            return;
        }

        for (int i = 0, amount = promoTimeItems.Length; i < amount; i++)
        {
            // Time.deltaTime is scaled frame time, so the promo countdown follows Time.timeScale.
            promoTimeItems[i].PromoTime -= Time.deltaTime;
            if (promoTimeItems[i].PromoTime <= 0)
            {
                havePromoTimeout = true;
                GameSparksManager.Instance.GetShopList(null);
            }
        }
    }

    /// <summary>
    /// Returns a new array each call, built from its own list, so the store's pending itemList is
    /// left as it is. Currency types other than gems and metal give an empty array.
    /// </summary>
    public ShopItem[] GetShopList(IxsaNia.CurrencyType type)
    {
        var itemList = new List<ShopItem>();

        if (type == IxsaNia.CurrencyType.Gems)
        {
            for (int i = 0, amount = shopArray.Length; i < amount; i ++)
            {
                if (shopArray[i].currencyType == IxsaNia.CurrencyType.Gems)
                {
                    itemList.Add(shopArray[i]);
                }
            }
        }
        else if (type == IxsaNia.CurrencyType.Metal)
        {
            for (int i = 0, amount = shopArray.Length; i < amount; i++)
            {
                if (shopArray[i].currencyType == IxsaNia.CurrencyType.Metal)
                {
                    itemList.Add(shopArray[i]);
                }
            }
        }
        return itemList.ToArray();
    }

    public void UpdateShopItems(ShopItem[] items)
    {
        itemList.Clear();

        for (int i = 0, amount = items.Length; i < amount; i++)
        {
            if (items[i].currencyType == IxsaNia.CurrencyType.Metal)
            {
                itemList.Add(items[i]);
            }
            else if (items[i].currencyType == IxsaNia.CurrencyType.Gems)
            {
                // Catalogue gem ids are short names; the fixed prefix makes them match the store's
                // product ids.
                items[i].SetProductId("com.zombotstudio.ixsania." + items[i].productId);
            }
        }

        shopArray = items;
        // Store setup is started on every catalogue update, and the list shown to the player is
        // built only in its callbacks.
        GetStoreProductInfo(items);
    }

    public bool IsPromoTimeItem(string productId)
    {
        if (promoTimeItems == null) return false;
        for (int i = 0; i < promoTimeItems.Length; i ++)
        {
            if (promoTimeItems[i].productId == productId)
            {
                return true;
            }
        }
        return false;
    }

    public double GetPromoTime(string productId)
    {
        if (promoTimeItems == null) return 0;
        for (int i = 0; i < promoTimeItems.Length; i++)
        {
            if (promoTimeItems[i].productId == productId)
            {
                return promoTimeItems[i].PromoTime;
            }
        }
        return 0;
    }

    private bool CheckPromoTimeItem()
    {
        return promoTimeItems != null && promoTimeItems.Length != 0;
    }

    public void BuyProductEvent(string productId)
    {
        if (controller != null && extensions != null)
        {
            Product product = controller.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                controller.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    void GetStoreProductInfo(ShopItem[] items)
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        for (int i = 0, amount = items.Length; i < amount; i ++)
        {
            if (items[i].currencyType == IxsaNia.CurrencyType.Gems)
            {
                builder.AddProduct(items[i].productId, ProductType.Consumable);
            }
        }

        // Initialize finishes asynchronously in either OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    void InitShopList()
    {
        shopArray = itemList.ToArray();

        // Only items with time left when the list is built take part in the countdown.
        promoTimeItems = shopArray.Where(x => x.PromoTime > 0).ToArray();
        havePromoTimeout = false;
        if (UpdateShopListEvent != null)
        {
            UpdateShopListEvent();
        }

        if (isLogin)
        {
            UIController.Instance.ShopListReady();
            isLogin = false;
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;

        Product[] products = controller.products.all;

        for (int i = 0; i < products.Length; i++)
        {
            if (products[i].availableToPurchase)
            {
                // shopArray still holds the full catalogue at this point, so gem items are found
                // here by their prefixed id.
                var item = shopArray.Where(x => x.productId == products[i].definition.id).FirstOrDefault();

                if (item == null)
                {
                    Debug.LogWarning("Invalid Product Id: " + products[i].definition.id);
                    continue;
                }

                // Upper-casing first lets the bracketed suffix match whatever casing the store
                // title uses.
                string title = products[i].metadata.localizedTitle.ToUpper();
                title = title.Replace("(IXSANIA)", string.Empty);
                item.SetTitle(title);

                item.SetPrice((float)products[i].metadata.localizedPrice, products[i].metadata.localizedPriceString);

                // A gem item the store marks unavailable never reaches itemList and is not shown.
                itemList.Add(item);
            }
        }
        InitShopList();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Store Initialize Failed: " + error.ToString());
        // After a failed setup the shop shows only the metal items added in UpdateShopItems.
        InitShopList();
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("PurchaseProcessingResult");

        if (e.purchasedProduct != null && e.purchasedProduct.hasReceipt)
        {
            // Price in hundredths: 4.99 becomes 499, with any further fraction truncated.
            int price = Decimal.ToInt32(e.purchasedProduct.metadata.localizedPrice * 100);
            // The receipt is JSON whose Payload field is itself a JSON string; the inner object's
            // json and signature fields are read as the store data and its signature.
            var json = (Dictionary<string, object>)MiniJson.JsonDecode((string)((Dictionary<string, object>)MiniJson.JsonDecode(e.purchasedProduct.receipt))["Payload"]);

            string store_specific_id = (string)json["json"];
            string v1 = (string)json["signature"];
            string productId = e.purchasedProduct.definition.id;

            GA_PurchaseData data = new GA_PurchaseData(e.purchasedProduct.metadata.isoCurrencyCode, price, IxsaNia.CurrencyType.Gems.ToString(), productId, "Google Store", e.purchasedProduct.receipt, v1);

            GameSparksManager.Instance.BuyGems(productId, "google", v1, store_specific_id, data, PurchaseSeccessEvent);
        }

        // Complete is returned whether or not a receipt was present, which tells Unity IAP the
        // transaction is finished.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        string reason = "Purchase Fail: " + p.ToString() + " product id => " + i.definition.id;
        Debug.Log(reason);
        // A user cancel is only logged; every other failure also shows a modal with the reason.
        if (p != PurchaseFailureReason.UserCancelled)
            UIController.Instance.ModalView.ShowModal(reason);
    }
}

public class ShopItem
{
    public string productId;
    public string title;
    public IxsaNia.CurrencyType currencyType;
    public float price;
    public float mutiplier;
    public int amount, Limited;
    public double PromoTime;
    public string StorePriceString;

    public void SetProductId(string productId)
    {
        this.productId = productId;
    }

    public void SetTitle(string title)
    {
        this.title = title;
    }

    public void SetPrice(float price, string stringPrice)
    {
        this.price = price;
        StorePriceString = stringPrice;
    }

    /// <summary>
    /// Either a purchase limit or a running promo marks the item as on sale.
    /// </summary>
    public bool IsSale()
    {
        return Limited > 0 || PromoTime > 0;
    }

    public string GetPriceString()
    {
        // Gem prices are the store's localized string set through SetPrice; other currencies print
        // the numeric price.
        if (currencyType == IxsaNia.CurrencyType.Gems)
        {
            return StorePriceString;
        }
        return price.ToString();
    }

    public float GetPrice()
    {
        return price;
    }

    /// <summary>
    /// Price times mutiplier, so 80 with mutiplier 1.25 gives "100".
    /// </summary>
    public string GetOriginPriceString()
    {
        return (price * mutiplier).ToString();
    }
}

public struct GA_PurchaseData
{
    public string Currency;
    public int Amount;
    public string ItemType;
    public string ItemId;
    public string CartType;
    public string Receipt;
    public string Signature;

    public GA_PurchaseData(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
    {
        Currency = currency;
        Amount = amount;
        ItemType = itemType;
        ItemId = itemId;
        CartType = cartType;
        Receipt = receipt;
        Signature = signature;
    }

    /// <summary>
    /// Leaves Signature empty for purchases that carry none.
    /// </summary>
    public GA_PurchaseData(string currency, int amount, string itemType, string itemId, string cartType, string receipt)
    {
        Currency = currency;
        Amount = amount;
        ItemType = itemType;
        ItemId = itemId;
        CartType = cartType;
        Receipt = receipt;
        Signature = string.Empty;
    }
}
