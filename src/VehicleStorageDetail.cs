/*
 * Shows the detail panel for one selected vehicle card in either storage or shop mode, and runs
 * the sell, choose and purchase actions for it. SetDetailState sets the mode and the button set
 * first. SetDetail then records the card's ids, fills the stat texts and, in shop mode, the
 * purchase state and requirement rows, and starts a coroutine that builds a 3D preview model. The
 * two preview tabs switch between that model and a grid view with flat icons for each equipped
 * attachment, and each switch destroys and rebuilds what it shows. Server requests go through
 * GameSparksManager, and their callbacks log analytics and then either leave the screen or raise
 * SellCompletedEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;
using Mech.Data;
using UniRx;
using IxsaNia;
using DraraVan;

public class VehicleStorageDetail : MonoBehaviour {

    /// <summary>
    /// Raised after a successful sell; the list panel assigns it so it can rebuild its cards.
    /// </summary>
    public Action SellCompletedEvent;

    #region Inspector
    [SerializeField]
    private ResourceModalView resourceModalView;
    [SerializeField]
    private GameObject orthoPrefab;
    [SerializeField]
    private GameObject requireItemPrefab;
    [SerializeField]
    private GameObject loadingCycleObj;
    [SerializeField]
    private GameObject previewBtnOn;
    [SerializeField]
    private GameObject gridBtnOn;
    [SerializeField]
    private GameObject purchaseMask;
    [SerializeField]
    private GameObject BuildTextObj;
    [SerializeField]
    private EquippableGridControl equippableGird;
    [SerializeField]
    private ScrollRect infoScrollRect;
    [SerializeField]
    private Transform orthoRoot;
    [SerializeField]
    private Transform requireItemRoot;
    [SerializeField]
    private RectTransform propertyRect;
    [SerializeField]
    private Button PreviewModelBtn;
    [SerializeField]
    private Button PreviewGridBtn;
    [SerializeField]
    private Button trashcanBtn;
    [SerializeField]
    private Button purchaseBtn;
    [SerializeField]
    private Button chooseBtn;
    [SerializeField]
    private SwitchColor switchColor;
    [SerializeField]
    private Text previewBtnText;
    [SerializeField]
    private Text gridBtnText;
    [SerializeField]
    private Text vehicleName;
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private Text speedText;
    [SerializeField]
    private Text skillText;
    [SerializeField]
    private Text gunCapText;
    [SerializeField]
    private Text speedCapText;
    [SerializeField]
    private Text durabilityText;
    [SerializeField]
    private Text requireLvText;
    #endregion

    #region Field    
    /// <summary>
    /// Looked up by tag the first time a model is created and cached after that; every preview
    /// model is parented under it.
    /// </summary>
    private Transform vehicleModelRoot;
    private MechArmsSetup armsSetup;
    private VehicleItemCard currentItemCard;
    private EquippableAttachment equippedPart;
    /// <summary>
    /// Handle of the running CreateVehicle coroutine, kept so a new preview or the grid tab can
    /// stop a pending build; the coroutine sets it back to null when it finishes.
    /// </summary>
    private Coroutine setupVehicleCoroutine;
    /// <summary>
    /// The instantiated preview model; it is destroyed when a new card is shown, when the grid tab
    /// opens and when the detail is cleared.
    /// </summary>
    private GameObject vehicleModelTemp;
    private VehicleStorage.VehicleListType currentType;
    private List<MaterialItem> requirementItemList;
    private Vector3 defaultAngle = new Vector3(0, -180, 0);
    /// <summary>
    /// True while the 3D tab is active; ClickPreviewModel uses it to skip rebuilding a model that
    /// is already shown.
    /// </summary>
    private bool isModelPreview;
    private int battleIndex;
    /// <summary>
    /// Set to -1 by ClearDetail to mean no card is loaded; the preview, sell, choose and purchase
    /// handlers return early on that value.
    /// </summary>
    private int vehiclePartId;
    private int vehicleId;
    /// <summary>
    /// Filled with current level and max level, so level 3 of 10 reads "3 /10".
    /// </summary>
    private string levelFormat = "{0} /{1}";
    #endregion

    private void Start()
    {
        PreviewModelBtn.onClick.AddListener(ClickPreviewModel);
        PreviewGridBtn.onClick.AddListener(ClickPreviewGrid);
        trashcanBtn.onClick.AddListener(ClickTrashcanBtn);
        purchaseBtn.onClick.AddListener(ClickPurchaseBtn);
        chooseBtn.onClick.AddListener(ClickChooseBtn);
    }

    private void OnEnable()
    {
        // The handler is attached on enable and removed on disable; the null check in OnDisable
        // covers the controller already being gone when this object is disabled.
        IAPController.Instance.PurchaseSeccessEvent += PurchasedCallback;
    }

    private void OnDisable()
    {
        if (IAPController.Instance != null)
        {
            IAPController.Instance.PurchaseSeccessEvent -= PurchasedCallback;
        }
    }
    

    #region Accessible Method
    public void SetBattleIndex(int index)
    {
        this.battleIndex = index;
    }

    /// <summary>
    /// Must run before SetDetail, which reads currentType to decide whether to build the purchase
    /// state and the requirement rows.
    /// </summary>
    public void SetDetailState(VehicleStorage.VehicleListType type)
    {
        currentType = type;

        SwitchButtons(type == VehicleStorage.VehicleListType.Storage);
        if (type == VehicleStorage.VehicleListType.Storage)
        {
			requireItemRoot.parent.gameObject.SetActive(false);
            // Storage mode hides the requirement row, so the property area's bottom edge sits at
            // 80; shop mode raises it to 200 to leave room for the requirements.
            propertyRect.offsetMin = new Vector2(propertyRect.rect.xMin, 80);
            UICameraBgController.Instance.EnableBackgound(UICameraBgType.VehicleStorage);
        }
        else
        {
            requireItemRoot.parent.gameObject.SetActive(true);
            propertyRect.offsetMin = new Vector2(propertyRect.rect.xMin, 200);
            UICameraBgController.Instance.EnableBackgound(UICameraBgType.VehicleShop);
        }
    }

    public void SetDetail(VehicleItemCard card)
    {
        orthoRoot.gameObject.SetActive(false);
        purchaseMask.SetActive(false);

        // A null card only blanks the property texts; it returns before touching the model, the
        // ids or currentItemCard, so those keep their previous values.
        if (card == null)
        {
            SetupProperty(null);
            return;
        }

        if (vehicleModelTemp != null)
        {
            Destroy(vehicleModelTemp);
        }

        currentItemCard = card;

        vehiclePartId = card.PlayerMech.Vehicle.PlayerPartId;
        vehicleId = card.PlayerMech.Vehicle.Id;

        if (currentType == VehicleStorage.VehicleListType.Shop)
        {
            CheckPurchaseBtn();
            SetRequirement();
        }

        SetupProperty(card);
        PreviewModel();
    }

    public void ClearDetail()
    {
        if (vehicleModelTemp != null)
        {
            Destroy(vehicleModelTemp);
        }
        currentItemCard = null;
        vehiclePartId = -1;
        vehicleId = -1;
    }
    #endregion
    
    #region Coroutine Method
    /// <summary>
    /// Waits one frame with the loading indicator on before instantiating from the pool, so the
    /// indicator can be drawn before the heavier work.
    /// </summary>
    IEnumerator CreateVehicle(PlayerMech playerMech)
    {
        loadingCycleObj.SetActive(true);
        yield return null;

        vehicleModelTemp = Instantiate(VehiclePool.Instance.Pool[playerMech.Vehicle.Model]);
        vehicleModelTemp.SetActive(true);

        if (vehicleModelRoot == null)
        {
            vehicleModelRoot = GameObject.FindGameObjectWithTag("VehicleStoragePreview").transform.Find("MechRoot");
        }

        // Each new model resets the root to the default facing of -180 degrees about Y, and the
        // model is zeroed in local space so it sits exactly on the root.
        vehicleModelRoot.localRotation = Quaternion.Euler(defaultAngle);
        vehicleModelTemp.transform.SetParent(vehicleModelRoot);
        vehicleModelTemp.transform.localScale = Vector3.one;
        vehicleModelTemp.transform.localRotation = Quaternion.identity;
        vehicleModelTemp.transform.localPosition = Vector3.zero;

        armsSetup = vehicleModelTemp.GetComponent<MechArmsSetup>();
        UIController.Instance.SetupMechAttachment(playerMech, armsSetup);

        loadingCycleObj.SetActive(false);
        if (!vehicleModelRoot.gameObject.activeInHierarchy)
        {
            vehicleModelRoot.gameObject.SetActive(true);
        }
        // Marks that no build is pending, so the next PreviewModel or grid click has nothing to
        // stop.
        setupVehicleCoroutine = null;
    }
    #endregion

    #region Private Method
    /// <summary>
    /// Uses the card's CanPurchase result; when false the Button component is disabled, a mask
    /// covers it and the card's LevelLimit is shown as the required level.
    /// </summary>
    private void CheckPurchaseBtn()
    {
        var available = currentItemCard.CanPurchase();
        purchaseBtn.enabled = available;
        purchaseMask.SetActive(!available);
        BuildTextObj.SetActive(available);

        if (available)
        {
            switchColor.SwitchOn();
        }
        else
        {
            switchColor.SwitchOff();
            requireLvText.text = currentItemCard.LevelLimit.ToString();
        }
    }

    /// <summary>
    /// Reuses MaterialItem rows across cards: every existing row is hidden first, new rows are
    /// created only when the requirement count exceeds the pool, and the first rows are
    /// re-initialised. Showing 3 requirements after 2 creates one row; showing 1 afterwards leaves
    /// rows two and three hidden.
    /// </summary>
    private void SetRequirement()
    {
        if (requirementItemList != null)
        {
            for (int i = 0; i < requirementItemList.Count; i++)
            {
                requirementItemList[i].gameObject.SetActive(false);
            }
        }

        if (currentItemCard.VehicleShopData.Requirement == null) return;

        int length = currentItemCard.VehicleShopData.Requirement.Length;
        if (length <= 0)
        {
            return;
        }

        if (requirementItemList == null)
        {
            requirementItemList = new List<MaterialItem>();
        }

        for (int i = 0; i < length; i++)
        {
            int id = currentItemCard.VehicleShopData.Requirement[i].ID;
            int amount = currentItemCard.VehicleShopData.Requirement[i].Amount;

            if (i >= requirementItemList.Count)
            {
                GameObject temp = Instantiate(requireItemPrefab, requireItemRoot);
                temp.transform.localScale = Vector3.one;
                requirementItemList.Add(temp.GetComponent<MaterialItem>());
            }

            // Ids below 1000 are treated as currencies and the rest as items; only currencies take
            // the promo multiplier, and only when it is below 1. For example 500 at PromoPrice 0.8
            // becomes 400, and the int cast truncates, so 5 at 0.75 gives 3.
            if (id < 1000 && currentItemCard.VehicleShopData.PromoPrice < 1)
            {
                amount = (int)(amount * currentItemCard.VehicleShopData.PromoPrice);
            }

            requirementItemList[i].InitRequire(id, amount);

            bool isEnough = false;
            if (id < 1000)
            {
                isEnough = GameMain.Instance.Player.IsEnoughCurrency((CurrencyType)id, amount);
            }
            else
            {
                isEnough = GameMain.Instance.Player.IsEnoughItem(id, amount);
            }

            requirementItemList[i].CheckEnough(isEnough);
        }
    }

    private void SetupProperty(VehicleItemCard card)
    {
        // Scrolls the info panel back to the top for every card, including the empty one.
        infoScrollRect.verticalNormalizedPosition = 1;
        if (card != null)
        {
            // Recomputes enhancements first so the EnhancedProperty values read below match the
            // mech's current state.
            card.PlayerMech.CalculateVehicleEnhancements();
        }

        vehicleName.text = card != null ? card.PlayerMech.Vehicle.Name : string.Empty;
        levelText.text = card != null ? string.Format(levelFormat, card.PlayerMech.Vehicle.Level.ToString(), card.PlayerMech.Vehicle.MaxLevel.ToString()) : string.Empty;
        speedCapText.text = card != null ? (card.PlayerMech.Vehicle.MaxSpeed.Value).ToString() : string.Empty;
        // Durability is the vehicle's enhanced max armor plus the armor that MechStatCalculator
        // adds for the mech's attachments.
        durabilityText.text = card != null ? (card.PlayerMech.Vehicle.EnhancedProperty.MaxArmor.FinalValue + MechStatCalculator.Instance.GetMechAttachmentArmor(card.PlayerMech)).ToString() : string.Empty;
        skillText.text = card != null ? card.PlayerMech.Vehicle.VehicleSkill.SkillName : string.Empty;
        gunCapText.text = card != null ? (card.PlayerMech.Vehicle.GunCap).ToString() : string.Empty;

        if (card == null)
        {
            speedText.text = string.Empty;
            return;
        }

        speedText.text = (MechStatCalculator.Instance.GetVehicleSpeed(card.PlayerMech)).ToString();
    }

    /// <summary>
    /// Storage mode shows sell and choose; shop mode shows only purchase.
    /// </summary>
    private void SwitchButtons(bool isStorage)
    {
        trashcanBtn.gameObject.SetActive(isStorage);
        chooseBtn.gameObject.SetActive(isStorage);
        purchaseBtn.gameObject.SetActive(!isStorage);
    }

    private void PreviewModel()
    {
        isModelPreview = true;
        equippableGird.Close();
        CheckVehicleInfoTab(true);

        // Stops any build still in progress so two coroutines do not each instantiate a model.
        if (setupVehicleCoroutine != null)
        {
            StopCoroutine(setupVehicleCoroutine);
        }
        setupVehicleCoroutine = StartCoroutine(CreateVehicle(currentItemCard.PlayerMech));
    }

    private void ClickPreviewModel()
    {
        // The icon overlay is hidden on every click, even when the model tab is already active.
        orthoRoot.gameObject.SetActive(false);

        if (isModelPreview)
        {
            return;
        }

        if (vehiclePartId == -1)
        {
            return;
        }

        PreviewModel();
    }

    private void ClickPreviewGrid()
    {
        if (currentItemCard == null)
        {
            return;
        }

        // Switching to the grid stops a pending build and destroys the model before the grid and
        // icons are laid out from the same mech.
        isModelPreview = false;
        CheckVehicleInfoTab(false);

        if (setupVehicleCoroutine != null)
        {
            StopCoroutine(setupVehicleCoroutine);
        }
        if (vehicleModelTemp != null)
        {
            Destroy(vehicleModelTemp);
        }

        equippableGird.SetupGrid(currentItemCard.PlayerMech);
        SetupEquippedIcon();
    }

    private void SetupEquippedIcon()
    {
        //Destroy old ortho attachments
        for (int i = 0; i < orthoRoot.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays the same during
            // this loop and every index still reaches a child.
            Destroy(orthoRoot.GetChild(i).gameObject);
        }

        foreach (KeyValuePair<EquipSide, List<EquippableAttachment>> attachment in currentItemCard.PlayerMech.EquippedAttachments)
        {
            int length = attachment.Value.Count;
            EquippableGrids grid = equippableGird.GetEquippableGrid(attachment.Key);

            for (int i = 0; i < length; i++)
            {
                // equippedPart is a field that is overwritten for each attachment; after the loops
                // it holds the last one placed.
                equippedPart = attachment.Value[i];

                GameObject ortho = Instantiate(orthoPrefab, orthoRoot);
                ortho.transform.localScale = Vector3.one;
                // Placed in world space at the position the side's grid reports for the part's
                // EquippedGrid cell.
                ortho.transform.position = grid.GetEquippedPositionByGridAxis(equippedPart.EquippedGrid);

                OrthoAttachment orthoAttachment = ortho.GetComponent<OrthoAttachment>();
                int maxX = equippedPart.Grids.Max(x => x.X);
                int maxY = equippedPart.Grids.Max(y => y.Y);

                // The maxima come from LINQ, but the minima start at 0, so minX and minY are never
                // above zero; cells at x 1..3 and y -1..2 give minX 0, maxX 3, minY -1, maxY 2.
                int minX = 0, minY = 0;

                for (int j = 0; j < equippedPart.Grids.Length; j++)
                {
                    if (minX > equippedPart.Grids[j].X)
                    {
                        minX = equippedPart.Grids[j].X;
                    }

                    if (minY > equippedPart.Grids[j].Y)
                    {
                        minY = equippedPart.Grids[j].Y;
                    }
                }



                orthoAttachment.Init(UIController.Instance.GetOrthoSprite(equippedPart.Model), minX, minY, maxX, maxY);
            }
        }

        orthoRoot.gameObject.SetActive(true);
    }

    /// <summary>
    /// Highlights the active tab: white text and the "on" marker for the selected one, the dark
    /// text colour for the other.
    /// </summary>
    private void CheckVehicleInfoTab(bool isPreview)
    {
        previewBtnOn.SetActive(isPreview);
        gridBtnOn.SetActive(!isPreview);

        previewBtnText.color = isPreview ? Color.white : IxsaNia.Constants.Color.DarkTextColor;
        gridBtnText.color = isPreview ? IxsaNia.Constants.Color.DarkTextColor : Color.white;
    }

    private void ClickTrashcanBtn()
    {
        if (vehiclePartId == -1)
        {
            return;
        }

        // The sell reward is looked up in ObtainItems by the vehicle's level; the confirmation
        // modal calls SendSellVehicle only when accepted.
        SellPartData sellingData = new Util.SellDataAssetCreateRequest(currentItemCard.PlayerMech.Vehicle.Id, false).CreatedAsset;
        resourceModalView.ShowMessage(sellingData.ObtainItems[currentItemCard.PlayerMech.Vehicle.Level], SendSellVehicle, null);
    }

    private void SendSellVehicle()
    {
        GameSparksManager.Instance.SellVehicle(vehicleId, vehiclePartId, OnSellCallBack);
    }

    private void ClickPurchaseBtn()
    {
        if (vehiclePartId == -1)
        {
            return;
        }

        // Re-checks each requirement with the same currency rule and promo rule as SetRequirement
        // and stops at the first shortfall with a warning; only after all pass does it advance the
        // tutorial and send the purchase with the battle index.
        for(int i = 0; currentItemCard.VehicleShopData.Requirement != null && i < currentItemCard.VehicleShopData.Requirement.Length; i++)
        {
            int id = currentItemCard.VehicleShopData.Requirement[i].ID;
            int amount = currentItemCard.VehicleShopData.Requirement[i].Amount;

            if (id < 1000)
            {
                if (currentItemCard.VehicleShopData.PromoPrice < 1)
                {
                    amount = (int)(amount * currentItemCard.VehicleShopData.PromoPrice);
                }

                if (!GameMain.Instance.Player.IsEnoughCurrency((CurrencyType)id, amount))
                {
                    UIController.Instance.FadeOutModal.ShowWarningMsg("Not Enough Currency");
                    return;
                }
            }
            else
            {
                if (!GameMain.Instance.Player.IsEnoughItem(id, amount))
                {
                    UIController.Instance.FadeOutModal.ShowWarningMsg("Not Enough Material");
                    return;
                }
            }
        }

        if(TutorialController.Instance != null)
        {
            TutorialController.Instance.CallNext(purchaseBtn.gameObject);
        }

        GameSparksManager.Instance.PurchaseVehicle(currentItemCard.VehicleShopData.MechSetId, battleIndex, OnPurchaseCallback);
    }

    private void ClickChooseBtn()
    {
        if (vehiclePartId == -1)
        {
            return;
        }

        // Asks the server to put this vehicle into the hangar slot given by battleIndex.
        GameSparksManager.Instance.SetHangarSlot(vehiclePartId, battleIndex, OnChooseCallback);
    }

    private void OnChooseCallback(bool success)
    {
        if (!success) return;
        
        // Logs a design event keyed by vehicle id, then leaves the screen through the top bar's
        // back button.
        GameAnalytics.NewDesignEvent("Change:Vehicle:" + vehicleId.ToString(), 1f);
        UIController.Instance.TopBarController.ClickBackButton();
    }

    private void OnPurchaseCallback(bool success)
    {
        if (!success) return;
        
        // If the buy-vehicle tutorial is still pending, reports that chapter as finished before
        // leaving the screen.
        if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyVehicle))
        {
            GameSparksManager.Instance.TutorialProgress(null, true, TutorialChapter.BuyVehicle.ToString(), 99);
        }

        GameAnalytics.NewDesignEvent("Purchase:Vehicle:" + currentItemCard.VehicleShopData.MechSetId.ToString(), 1f);
        UIController.Instance.TopBarController.ClickBackButton();
    }

    private void OnSellCallBack(bool success, RewardData[] rewards)
    {
        if (!success) return;

        GameAnalytics.NewDesignEvent("Sell:Vehicle:" + vehicleId.ToString(), 1f);
        // Shows the returned rewards, then lets the list panel rebuild through SellCompletedEvent.
        UIController.Instance.ItemAcquiredView.ShowItemAcquired(rewards);

        if (SellCompletedEvent != null)
        {
            SellCompletedEvent();
        }
    }

    private void PurchasedCallback(bool success)
    {
        
    }
    #endregion
}
