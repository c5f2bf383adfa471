/*
 * Fills a scrolling list of vehicle cards and hands the selected card to the detail panel. In
 * storage mode the cards come from the player's mechs that are not in a battle slot; in shop mode
 * they come from a list fetched from the server. Init picks the mode, hands it to the detail
 * panel, hides every pooled card and then rebuilds the list. Card objects are created only when
 * the list grows and are reused after that. After a build the first card is selected and the
 * optional callback passed to Init runs, and a sell in the detail panel runs Init again in the
 * current mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mech.Data;
using IxsaNia;
using DraraVan;

public class VehicleStorageList : MonoBehaviour {

    #region Inspector
    [SerializeField]
    private VehicleStorageDetail vehicleDetail;
    [SerializeField]
    private GameObject vehicleItemPrefab;
    [SerializeField]
    private Transform vehicleListRoot;
    [SerializeField]
    private Transform darkMask;
    [SerializeField]
    private Button ShopBtn;
    [SerializeField]
    private Button StorageBtn;
    #endregion

    #region Field
    /// <summary>
    /// Pool of card instances shared by both modes; cards beyond the current count stay in the
    /// list, hidden.
    /// </summary>
    private List<VehicleItemCard> itemCardList = new List<VehicleItemCard>();
    private Action alreadyAction;
    private GameObject itemTemp;
    private VehicleItemCard currentItemCard;
    /// <summary>
    /// Set in Init only in storage mode and kept afterwards, so later length checks read the last
    /// storage set.
    /// </summary>
    private PlayerMech[] meches;
    private VehicleStorage.VehicleListType currentType;
    #endregion

    void Start()
    {
        ShopBtn.onClick.AddListener(ClickShopBtn);
        StorageBtn.onClick.AddListener(ClickStorageBtn);
        // Assigned with '=', so it replaces any handler set before.
        vehicleDetail.SellCompletedEvent = SellCompletedCB;
    }

    #region Accessible Method
    public void Init(VehicleStorage.VehicleListType type, Action alreadyCB = null)
    {
        alreadyAction = alreadyCB;

        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }

        if (type == VehicleStorage.VehicleListType.Storage)
        {
            // Keeps only the mechs whose key is not in BattleIds, so vehicles already in a battle
            // slot are left out.
            meches = GameMain.Instance.Player.Mechs.Where(x => !Extensions.Contains(GameMain.Instance.Player.BattleIds, x.Key))
                                                        .ToDictionary(x => x.Key, x => x.Value)
                                                        .Values.ToArray();
        }

        // While the buy-vehicle tutorial is pending the shop is forced; otherwise an empty storage
        // also falls back to the shop.
        if(GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyVehicle))
        {
            type = VehicleStorage.VehicleListType.Shop;
        }
        else
        {
            if (meches.Length == 0)
            {
                type = VehicleStorage.VehicleListType.Shop;
            }
        }

        for (int i = 0; i < itemCardList.Count; i++)
        {
            itemCardList[i].gameObject.SetActive(false);
        }

        currentType = type;
        currentItemCard = null;

        vehicleDetail.SetDetailState(currentType);
        if (type == VehicleStorage.VehicleListType.Shop)
        {
            // The dark mask moves over the other mode's button, so it covers the inactive tab.
            darkMask.localPosition = StorageBtn.transform.localPosition;
            // The shop list arrives later through the CreateVehicleShopList callback.
            GameSparksManager.Instance.GetVehicleShopList(CreateVehicleShopList);
        }
        else if (type == VehicleStorage.VehicleListType.Storage)
        {
            darkMask.localPosition = ShopBtn.transform.localPosition;
            CreateVehicleStorageList();
        }
	}
    
    /// <summary>
    /// Selecting the already-selected card does nothing; otherwise the previous card is deselected
    /// and the new one is sent to the detail panel.
    /// </summary>
    public void SelectItemCard(VehicleItemCard card)
    {
        if (currentItemCard == card)
        {
            return;
        }

        if (currentItemCard != null)
        {
            currentItemCard.SelectItem(false);
        }

        currentItemCard = card;
        currentItemCard.SelectItem(true);
        vehicleDetail.SetDetail(currentItemCard);
    }

    /// <summary>
    /// Only shop cards carry VehicleShopData; the search covers all pooled cards, hidden ones
    /// included, and returns the first match or null.
    /// </summary>
    public VehicleItemCard GetItemCard(int mechSetId)
    {
        for (int i = 0; i < itemCardList.Count; i++)
        {
            if (itemCardList[i].VehicleShopData != null && itemCardList[i].VehicleShopData.MechSetId == mechSetId)
            {
                return itemCardList[i];
            }
        }
        return null;
    }

    public void Clear()
    {
        currentItemCard = null;
    }
    #endregion

    #region Private Method
    private void CreateVehicleStorageList()
    {
        vehicleDetail.ClearDetail();

        // With no mechs the detail stays cleared, no card is selected and alreadyAction is not
        // called.
        if (meches.Length == 0)
            return;

        for (int i = 0; i < meches.Length; i++)
        {
            if (i >= itemCardList.Count)
            {
                itemTemp = Instantiate(vehicleItemPrefab, vehicleListRoot);
                itemTemp.transform.localScale = Vector3.one;

                VehicleItemCard card = itemTemp.GetComponent<VehicleItemCard>();
                itemCardList.Add(card);
            }

            itemCardList[i].InitStorageItemCard(meches[i]);
        }

        SelectItemCard(itemCardList[0]);

        if (alreadyAction != null)
        {
            alreadyAction();
        }
    }

    private void CreateVehicleShopList(VehicleShopData[] datas)
    {
        vehicleDetail.ClearDetail();

        // A null or empty shop list leaves the detail cleared and skips both the selection and
        // alreadyAction.
        if (datas == null || datas.Length == 0)
        {
            return;
        }

        for (int i = 0; i < datas.Length; i++)
        {
            if (i >= itemCardList.Count)
            {
                itemTemp = Instantiate(vehicleItemPrefab, vehicleListRoot);
                itemTemp.transform.localScale = Vector3.one;

                if(GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyVehicle))
                {
                    // The tutorial component is added only to newly created cards, and only while
                    // the buy-vehicle tutorial is pending.
                    itemTemp.AddComponent<TutorialSendEvent>().Init(TutorialChapter.BuyVehicle, "BuySelect:10");
                }

                VehicleItemCard card = itemTemp.GetComponent<VehicleItemCard>();
                itemCardList.Add(card);
            }

            itemCardList[i].InitShopItemCard(datas[i]);
        }

        SelectItemCard(itemCardList[0]);

        if (alreadyAction != null)
        {
            alreadyAction();
        }
    }

    private void ClickShopBtn()
    {
        if (currentType == VehicleStorage.VehicleListType.Shop)
        {
            return;
        }

        Init(VehicleStorage.VehicleListType.Shop);
    }

    private void ClickStorageBtn()
    {
        if (currentType == VehicleStorage.VehicleListType.Storage)
        {
            return;
        }
        // The storage tab stays blocked during the buy-vehicle tutorial and shows a warning when
        // there are no stored mechs.
        if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyVehicle))
        {
            return;
        }
        if (meches.Length == 0)
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("YOUR STORAGE IS EMPTY, PLEASE PURCHASE VEHICLE FIRST.");
            return;
        }

        Init(VehicleStorage.VehicleListType.Storage);
    }

    private void SellCompletedCB()
    {
        // Rebuilds in the current mode; in storage mode Init reads the player's mechs again, so
        // the sold vehicle drops out.
        Init(currentType);
    }
    #endregion
}
