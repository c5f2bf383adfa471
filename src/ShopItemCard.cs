/*
 * Renders one shop product as a pooled card: Init fills every label, color and icon from a
 * ShopItem and can be called again on the same card to show another product. Update then polls the
 * product's remaining promotion time each frame and rewrites the countdown label only when the
 * seconds change. ClickPurchase stops gem-priced purchases the player cannot afford. Otherwise it
 * hands the product id, currency and limited flag to the callback given to Init.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ShopItemCard : MonoBehaviour {
    [SerializeField]
    private Image currencyIconImage;
    [SerializeField]
    private Image productIconImage;
    [SerializeField]
    private Image bgImage;
    [SerializeField]
    private Image bgGradationImage;
    [SerializeField]
    private Color bgSaleColor = Color.white;
    [SerializeField]
    private Color bgNormalColor = Color.white;
    [SerializeField]
    private Color bgSaleGradationColor = Color.white;
    [SerializeField]
    private Color bgNormalGradationColor = Color.white;
    [SerializeField]
    private Image btnBgImage;
    [SerializeField]
    private Color normalBtnBgColor = Color.white;
    [SerializeField]
    private Color normalBtnMaskColor = Color.white;
    [SerializeField]
    private Color saleBtnBgColor = Color.white;
    [SerializeField]
    private Color saleBtnMaskColor = Color.white;
    [SerializeField]
    private Image btnMaskImage;
    [SerializeField]
    private GameObject lightFrame;
    [SerializeField]
    private GameObject promoTimeBg;
    [SerializeField]
    private GameObject oldPriceTitle;

    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text amountText;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private Text gemsAmountText;
    [SerializeField]
    private Text originPriceText;
    [SerializeField]
    private Button purchaseBtn;
    [SerializeField]
    private GameObject saleObj;

    /// <summary>
    /// Callback supplied to Init; when it is null, clicks do nothing after the affordability check.
    /// </summary>
    private Action<string, IxsaNia.CurrencyType, bool> purchaseEvent;
    private IxsaNia.CurrencyType currencyType;
    private TimeSpan promoTimeSpan;
    private System.Text.StringBuilder strBuilder;
    /// <summary>
    /// Label suffix used once a minute or less remains.
    /// </summary>
    private string lessMinFormat = "< {0}M ";
    private string timeFormat = "Expire: ";
    /// <summary>
    /// Last rendered remaining time in seconds; -1 makes the first Update after Init redraw.
    /// </summary>
    private double totalSeconds = -1;
    private int price;
    private string productId;
    private double promoTime;
    /// <summary>
    /// True when the item has Limited == 1, which tells the purchase callback to check availability
    /// first.
    /// </summary>
    private bool isCheck;
    /// <summary>
    /// On only for promo-timed products, and turned off once the final minute is shown.
    /// </summary>
    private bool isCountdown;

    private void Start() {
        purchaseBtn.onClick.AddListener(ClickPurchase);
    }

    public void Init(ShopItem item, Sprite productIcon, Action<string, IxsaNia.CurrencyType, bool> purchaseEvent = null) {
        // Reset because the card may be reused from a pool for a different product.
        totalSeconds = -1;
        productId = item.productId;
        currencyType = item.currencyType;
        isCheck = (item.Limited == 1) ? true : false;

        nameText.text = item.title;
        bool isSale = item.IsSale();
        saleObj.SetActive(isSale);
        bgImage.color = isSale ? bgSaleColor : bgNormalColor;
        bgGradationImage.color = isSale ? bgSaleGradationColor : bgNormalGradationColor;
        btnBgImage.color = isSale ? saleBtnBgColor : normalBtnBgColor;
        btnMaskImage.color = isSale ? saleBtnMaskColor : normalBtnMaskColor;
        currencyIconImage.sprite = UIController.Instance.GetCurrencyIcon((int)item.currencyType);
        if (productIcon == null) {
            productIconImage.gameObject.SetActive(false);
        } else {
            productIconImage.sprite = productIcon;
            productIconImage.gameObject.SetActive(true);
        }

        amountText.text = item.amount.ToString();
        lightFrame.SetActive(isSale);
        timeText.text = string.Empty;
        // Truncated to int; this is the gem cost compared against the player's gems in
        // ClickPurchase.
        price = (int)item.GetPrice();

        // Metal products are paid for in gems, so they use the gems label; other currencies use
        // the regular price label.
        bool isPriceGems = currencyType == IxsaNia.CurrencyType.Metal;
        priceText.gameObject.SetActive(!isPriceGems);
        gemsAmountText.gameObject.SetActive(isPriceGems);
        if (isPriceGems) {
            gemsAmountText.text = item.GetPriceString();
        } else {
            priceText.text = item.GetPriceString();
        }
        
        // A multiplier above 1 marks a discounted item and shows its original price.
        if (item.mutiplier > 1) {
            oldPriceTitle.SetActive(true);
            originPriceText.text = item.GetOriginPriceString();
        } else {
            oldPriceTitle.SetActive(false);
            originPriceText.text = string.Empty;
        }

        isCountdown = IAPController.Instance.IsPromoTimeItem(productId);
        promoTimeBg.SetActive(isCountdown);

        this.purchaseEvent = purchaseEvent;
        // Init also activates the card, so the pool can hide cards and simply re-Init them.
        gameObject.SetActive(true);
    }

    private void Update() {
        if (!isCountdown) {
            return;
        }

        // Polls every frame but rebuilds the string only when the remaining time changes.
        promoTimeSpan = TimeSpan.FromSeconds(IAPController.Instance.GetPromoTime(productId));
        if (totalSeconds == promoTimeSpan.TotalSeconds) {
            return;
        }

        totalSeconds = promoTimeSpan.TotalSeconds;

        if (strBuilder == null) {
            strBuilder = new System.Text.StringBuilder();
        }

        // Clearing Length reuses the builder's buffer instead of allocating on each redraw.
        strBuilder.Length = 0;
        strBuilder.Append(timeFormat);

        // At 60 seconds or less the label freezes at "Expire: < 1M " and the countdown stops;
        // later frames return early until Init runs again.
        if (totalSeconds <= 60) {
            timeText.text = strBuilder.AppendFormat(lessMinFormat, 1).ToString();
            isCountdown = false;
            return;
        }

        int time = 0;

        // Only the two largest units are shown. Example: 93784 s is 1 day 2 h 3 m 4 s and renders
        // "Expire: 1D 2H "; 3725 s renders "Expire: 1H 2M "; 125 s renders "Expire: 2M 5S".
        if (promoTimeSpan.Days > 0) {
            time = promoTimeSpan.Days;
            strBuilder.AppendFormat("{0}D ", time.ToString());

            time = promoTimeSpan.Hours;
            strBuilder.AppendFormat("{0}H ", time.ToString());
        } else if (promoTimeSpan.Hours > 0) {
            time = promoTimeSpan.Hours;
            strBuilder.AppendFormat("{0}H ", time.ToString());

            time = promoTimeSpan.Minutes;
            strBuilder.AppendFormat("{0}M ", time.ToString());
        } else {
            time = promoTimeSpan.Minutes;
            strBuilder.AppendFormat("{0}M ", time.ToString());

            time = promoTimeSpan.Seconds;
            strBuilder.AppendFormat("{0}S", time.ToString());
        }

        timeText.text = strBuilder.ToString();
    }

    private void ClickPurchase() {
        // Metal costs gems. When the player's gems fall short of price, the gems shop opens with a
        // warning and the callback is not invoked.
        if (currencyType == IxsaNia.CurrencyType.Metal && !GameMain.Instance.Player.IsEnoughCurrency(IxsaNia.CurrencyType.Gems, price)) {
            UIController.Instance.ShopView.OpenShopView(ShopView.ShopType.Gems);

            UIController.Instance.FadeOutModal.ShowWarningMsg("Not Enough Gems");
            return;
        }

        if (purchaseEvent != null) {
            purchaseEvent(productId, currencyType, isCheck);
        }
    }
}
