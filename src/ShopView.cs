/*
 * Runs the shop panel with two tabs, Metal and Gems, showing the player's header stats and a
 * pooled list of ShopItemCard instances for the selected currency. OpenShopView or a tab click
 * sets currentType and calls CheckShopList. CheckShopList fetches the items from IAPController and
 * re-Inits the cards with CheckProductLimited as their purchase callback. Limited products are
 * verified through GameSparksManager before purchase and set getNewShopList, so the list is
 * fetched again after a successful purchase. IAPController events are subscribed only while the
 * panel is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopView : ModalBackEvent {
    public enum ShopType {
        Metal,
        Gems
    }

    [SerializeField]
    private UnityEngine.U2D.SpriteAtlas productAtlas;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private Transform root;
    [SerializeField]
    private GameObject metalLight;
    [SerializeField]
    private GameObject gemsLight;

    [SerializeField]
    private Text metalText;
    [SerializeField]
    private Text gemsText;
    [SerializeField]
    private Text metalCountText;
    [SerializeField]
    private Text gemsCountText;

    [SerializeField]
    private Text levelText;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text clanText;
    [SerializeField]
    private UIWidgets.Progressbar expBar;
    [SerializeField]
    private Image metalIcon;
    [SerializeField]
    private Image gemsIcon;
    [SerializeField]
    private Button metalBtn;
    [SerializeField]
    private Button gemsBtn;
    [SerializeField]
    private Button backBtn;

    /// <summary>
    /// Result of the last atlas lookup; null after a failed lookup.
    /// </summary>
    private Sprite sprite;
    private ShopItem[] currentShopItems;
    private GameObject tempObj;
    private string[] enablePanelNames;
    /// <summary>
    /// Card pool reused across tabs and refreshes; cards are hidden, never destroyed.
    /// </summary>
    private List<ShopItemCard> itemCardList = new List<ShopItemCard>();

    /// <summary>
    /// Set when the pending purchase is a limited product, so PurchasedCallback fetches a fresh
    /// shop list.
    /// </summary>
    private bool getNewShopList;
    private ShopType currentType;

    void Start() {
        metalBtn.onClick.AddListener(ClickMetalTag);
        gemsBtn.onClick.AddListener(ClickGemsTag);
        backBtn.onClick.AddListener(CloseShop);
    }

    private void OnEnable() {
        // A list update from IAPController redraws the current tab, and purchase results refresh
        // the currency counters.
        IAPController.Instance.UpdateShopListEvent += CheckShopList;
        IAPController.Instance.PurchaseSeccessEvent += PurchasedCallback;
    }

    private void OnDisable() {
        // Guarded because the controller instance may already be null when this panel is disabled.
        if (IAPController.Instance != null) {
            IAPController.Instance.UpdateShopListEvent -= CheckShopList;
            IAPController.Instance.PurchaseSeccessEvent -= PurchasedCallback;
        }

        // Cards are hidden on disable; the next CheckShopList re-Inits and reactivates the ones it
        // needs.
        for(int i = 0; i < itemCardList.Count; i++) {
            itemCardList[i].gameObject.SetActive(false);
        }
    }

    public void OpenShopView(ShopType type) {
        metalCountText.text = GameMain.Instance.Player.Metal.ToString();
        gemsCountText.text = GameMain.Instance.Player.Gems.ToString();
        levelText.text = GameMain.Instance.Player.Level.ToString();
        nameText.text = GameMain.Instance.Player.PlayerName;
        clanText.text = GameMain.Instance.Player.AllianceName;
        expBar.Max = GameMain.Instance.Player.MaxExp;
        expBar.Value = GameMain.Instance.Player.CurrentExp;

        InitShopList(type);

        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name, uGUIPanelManager.PanelState.Show);
    }

    public override void BackEvent() {
        backBtn.onClick.Invoke();
    }

    private void InitShopList(ShopType type) {
        currentType = type;
        CheckTagState();
        CheckShopList();
    }

    private void CheckShopList() {
        // Both tabs give the cards CheckProductLimited as their purchase callback.
        if (currentType == ShopType.Gems) {
            SetupShopList(IAPController.Instance.GetShopList(IxsaNia.CurrencyType.Gems), CheckProductLimited);
        } else if (currentType == ShopType.Metal) {
            SetupShopList(IAPController.Instance.GetShopList(IxsaNia.CurrencyType.Metal), CheckProductLimited);
        }
    }

    private void ClickMetalTag() {
        // All cards are hidden first, so a null or empty fetch leaves the tab blank instead of
        // showing the previous tab's items.
        for(int i = 0; i < itemCardList.Count; i++) {
            itemCardList[i].gameObject.SetActive(false);
        }

        InitShopList(ShopType.Metal);
    }

    private void ClickGemsTag() {
        for (int i = 0; i < itemCardList.Count; i++) {
            itemCardList[i].gameObject.SetActive(false);
        }

        InitShopList(ShopType.Gems);
    }

    private void CloseShop() {
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name, uGUIPanelManager.PanelState.Hide);
    }

    /// <summary>
    /// Non-limited products are bought directly. Limited ones are checked on the server first: a
    /// positive result buys, and a negative one only fetches a fresh shop list, whose callback
    /// redraws the cards.
    /// </summary>
    private void CheckProductLimited(string productId, IxsaNia.CurrencyType type, bool isCheck) {
        getNewShopList = false;

        if (isCheck) {
            getNewShopList = true;

            GameSparksManager.Instance.CheckProductState(productId, (success) => {
                if (success) {
                    Purchase(type, productId);
                } else {
                    GameSparksManager.Instance.GetShopList(ShopListCB);
                }
            });
        } else {
            Purchase(type, productId);
        }
    }

    private void Purchase(IxsaNia.CurrencyType type, string productId) {
        if (type == IxsaNia.CurrencyType.Gems) {
            //Purchase Gems with real money
            BuyGemsEvent(productId);
        } else if (type == IxsaNia.CurrencyType.Metal) {
            //Purchase Metal with Gems
            GameSparksManager.Instance.PurchaseMetal(productId, IAPController.Instance.PurchaseSeccessEvent);
        }
    }

    private void BuyGemsEvent(string productId) {
        IAPController.Instance.BuyProductEvent(productId);
    }

    /// <summary>
    /// Null or empty input returns early and leaves the cards as they were. Example: with 5 pooled
    /// cards and 3 items, cards 3 and 4 are hidden and cards 0 to 2 are re-Init'ed. With 3 pooled
    /// cards and 5 items, two cards are instantiated under root.
    /// </summary>
    private void SetupShopList(ShopItem[] items, System.Action<string, IxsaNia.CurrencyType, bool> checkBeforePurchase = null) {
        if (items == null || items.Length == 0) {
            return;
        }

        currentShopItems = items;

        // Creates cards only when the list is longer than the pool; cards beyond the list are hidden.
        for (int i = items.Length; i < itemCardList.Count; i++) {
            itemCardList[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < items.Length; i++) {
            if (i >= itemCardList.Count) {
                tempObj = Instantiate(itemPrefab, root);
                tempObj.transform.localScale = Vector3.one;
                ShopItemCard card = tempObj.GetComponent<ShopItemCard>();
                itemCardList.Add(card);
            }

            itemCardList[i].Init(currentShopItems[i], GetProductIcon(currentShopItems[i].productId), checkBeforePurchase);
        }
    }

    /// <summary>
    /// Strips a fixed package-style prefix, then looks up the lowercased id in the atlas. An
    /// unmatched id logs a warning and returns null, which makes the card hide its icon.
    /// </summary>
    private Sprite GetProductIcon(string productId) {
        if (productId.Contains("com.zombotstudio.ixsania.")) {
            productId = productId.Replace("com.zombotstudio.ixsania.", string.Empty);
        }

        sprite = productAtlas.GetSprite(productId.ToLower());
        if (sprite == null) {
            Debug.LogWarning("Invalid Product Name: " + productId.ToLower());
        }

        return sprite;
    }

    /// <summary>
    /// A failed purchase changes nothing. A successful one updates both counters and requests a new
    /// shop list only for limited products.
    /// </summary>
    private void PurchasedCallback(bool success) {
        if (!success) {
            return;
        }

        UIController.Instance.FadeOutModal.ShowMsg("Purchase Completed");
        metalCountText.text = GameMain.Instance.Player.Metal.ToString();
        gemsCountText.text = GameMain.Instance.Player.Gems.ToString();

        if (!getNewShopList) {
            return;
        }

        GameSparksManager.Instance.GetShopList(ShopListCB);
    }

    /// <summary>
    /// Redraws the current tab only when the fetch succeeded.
    /// </summary>
    private void ShopListCB(bool success) {
        if (!success) {
            return;
        }

        CheckShopList();
    }

    /// <summary>
    /// The active tab gets its highlight object and white icon and text; the other tab is dimmed.
    /// </summary>
    private void CheckTagState() {
        metalLight.SetActive(currentType == ShopType.Metal);
        gemsLight.SetActive(currentType == ShopType.Gems);

        metalIcon.color = currentType == ShopType.Metal ? Color.white : IxsaNia.Constants.Color.DarkImageColor;
        gemsIcon.color = currentType == ShopType.Gems ? Color.white : IxsaNia.Constants.Color.DarkImageColor;

        metalText.color = currentType == ShopType.Metal ? Color.white : IxsaNia.Constants.Color.DarkTextColor;
        gemsText.color = currentType == ShopType.Gems ? Color.white : IxsaNia.Constants.Color.DarkTextColor;
    }
}
