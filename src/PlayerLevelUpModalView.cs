/*
 * Player level-up modal. ShowLevelUp resets the texts, stores the level, shows the panel and
 * requests the level-up rewards from the server. That reply stores the rewards, or null on
 * failure, and only then requests the vehicle shop list, so the two server calls run in sequence.
 * SetUnlockList fills in the reward amounts. It then lays out a vehicle title and the vehicles
 * with UnlockLv equal to the level, followed by a parts title and the craft requirements with
 * LevelRequirement equal to the level. These use pooled UnlockTitle and UnLockItem objects ordered
 * by sibling index. UnLockItem fills either its vehicle view or its attachment view, and
 * UnlockTitle sets the header text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mech.Data;

public class PlayerLevelUpModalView : ModalBackEvent {

    [SerializeField]
    private GameObject unlockTitlePrefab;

    [SerializeField]
    private GameObject unlockPrefab;

    [SerializeField]
    private Transform root;

    [SerializeField]
    private GameObject unlockText;


    [SerializeField]
    private Text newLevelText, metalAmountText, tokenAmountText;

    [SerializeField]
    private Button finishBtn;
    [SerializeField]
    private ScrollRect scrollRect;

    /// <summary>
    /// Pools that only grow and are reused by position on each showing.
    /// </summary>
    private List<UnlockTitle> unlockTitles = new List<UnlockTitle>();
    private List<UnLockItem> unlockItems = new List<UnLockItem>();
    private RewardData[] rewards;

    /// <summary>
    /// Shown until the rewards arrive, and kept for any currency with no matching reward.
    /// </summary>
    private string strZero = "0";
    private int level;

    void Start() {
        finishBtn.onClick.AddListener(Close);
    }

    public void ShowLevelUp(int newLevel) {
        // Scrolls back to the start so each showing begins at the first entry.
        scrollRect.horizontalNormalizedPosition = 0;

        newLevelText.text = newLevel.ToString();
        level = newLevel;

        metalAmountText.text = strZero;
        tokenAmountText.text = strZero;

        // The panel is shown at once, and the lists fill in later when the chained server replies
        // arrive.
        GameSparksManager.Instance.ReceiveLevelUpReward(SetRewards);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name, uGUIPanelManager.PanelState.Show, true, false, false);
    }

    public override void BackEvent() {
        finishBtn.onClick.Invoke();
    }

    /// <summary>
    /// On failure, rewards is cleared; the unlock list is requested
    /// either way.
    /// </summary>
    private void SetRewards(bool success, RewardData[] datas) {
        rewards = success ? datas : null;

        GameSparksManager.Instance.GetVehicleShopList(SetUnlockList);
    }

    private void SetUnlockList(VehicleShopData[] datas) {
        if (rewards != null) {
            SetupReward();
        }

        int idx = 0;

        int titleIdx = 0;
        // Placement order under root: with one vehicle and two parts, the vehicle title gets 0,
        // the vehicle 1, the parts title 2 and the parts 3 and 4, so stale pooled objects end up
        // after them.
        int itemSiblingIdx = 0; //for automatic update new item index
        if (datas != null && datas.Length !=0) {
            //check vehicle
            datas = datas.Where(x => x.UnlockLv == level).ToArray();
            if (datas.Length != 0) {
                // A title is instantiated only when the pool has none at this index.
                if (unlockTitles.Count <= titleIdx) {
                    GameObject obj = Instantiate(unlockTitlePrefab, root);
                    UnlockTitle title = obj.GetComponent<UnlockTitle>();
                    unlockTitles.Add(title);
                }
                unlockTitles[titleIdx].gameObject.SetActive(true);
                unlockTitles[titleIdx].SetTitle(true);
                unlockTitles[titleIdx].transform.SetSiblingIndex(itemSiblingIdx);
                titleIdx++;
                itemSiblingIdx++;
            }

            for (int i = 0; i < datas.Length; i++) {
                if (idx >= unlockItems.Count) {
                    GameObject obj = Instantiate(unlockPrefab, root);
                    obj.transform.localScale = Vector3.one;

                    UnLockItem unlockItem = obj.GetComponent<UnLockItem>();
                    unlockItems.Add(unlockItem);
                }

                var vehicleData = new Util.VehicleDataAssetCreateRequest(datas[i].MechId, false).CreatedAsset;
                unlockItems[idx].gameObject.SetActive(true);
                unlockItems[idx].UnlockVehicle(vehicleData);
                unlockItems[idx].transform.SetSiblingIndex(itemSiblingIdx);

                idx++;
                itemSiblingIdx++;
            }
        }

        //check attachment
        CraftRequirement[] craftDatas = GameMain.Instance.CraftRequirements.Where(x => x.LevelRequirement == level).ToArray();
        int cd = craftDatas.Length;

        // The extra unlock text follows only the attachment count, not the vehicle count.
        unlockText.gameObject.SetActive(cd > 0);

        if (cd > 0) {
            if (unlockTitles.Count <= titleIdx) {
                GameObject obj = Instantiate(unlockTitlePrefab, root);
                UnlockTitle title = obj.GetComponent<UnlockTitle>();
                unlockTitles.Add(title);
            }
            unlockTitles[titleIdx].gameObject.SetActive(true);
            unlockTitles[titleIdx].SetTitle(false);
            unlockTitles[titleIdx].transform.SetSiblingIndex(itemSiblingIdx);
            titleIdx++;
            itemSiblingIdx++;
        }

        // idx carries on from the vehicle loop, so attachments take the pool slots after the
        // vehicles.
        for (int i = 0; i < cd; i++) {
            if (idx >= unlockItems.Count) {
                GameObject obj = Instantiate(unlockPrefab, root);
                obj.transform.localScale = Vector3.one;

                UnLockItem unlockItem = obj.GetComponent<UnLockItem>();
                unlockItems.Add(unlockItem);
            }

            var attachmentData = new Util.EquippableAttachmentDataAssetCreateRequest(craftDatas[i].ID, false).CreatedAsset;
            unlockItems[idx].gameObject.SetActive(true);
            unlockItems[idx].UnlockAttachment(attachmentData);
            unlockItems[idx].transform.SetSiblingIndex(itemSiblingIdx);
            idx++;
            itemSiblingIdx++;
        }

        // Unused titles are hidden here; unused items are not, but Close deactivates every item,
        // so leftovers from an earlier showing stay hidden.
        for (int i = titleIdx; i < unlockTitles.Count; i++) {
            unlockTitles[i].gameObject.SetActive(false);
        }
    }

    private void SetupReward() {
        for (int i = 0; i < rewards.Length; i++) {
            // Rewards are matched by Id against the currency enum, and any other id is ignored. A
            // token reward is also added to LastReceivedToken before Close requests the token
            // animation.
            if (rewards[i].Id == (int)IxsaNia.CurrencyType.Metal) {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Metal", rewards[i].Amount, "Reward", "LevelUp");
                metalAmountText.text = rewards[i].Amount.ToString();
            } else if (rewards[i].Id == (int)IxsaNia.CurrencyType.Token) {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Token", rewards[i].Amount, "Reward", "LevelUp");
                GameMain.Instance.LastReceivedToken += rewards[i].Amount;
                tokenAmountText.text = rewards[i].Amount.ToString();
            }
        }
    }

    private void Close() {
        for (int i = 0; i < unlockItems.Count; i++) {
            unlockItems[i].gameObject.SetActive(false);
        }
        // Runs the league check and the token animation after hiding the items and before hiding
        // the panel.
        GameMain.Instance.Player.CheckLeagueUp();
        UIController.Instance.LobbyManager.LobbyTokenAnimControl.CheckLoginLevel = true;
        UIController.Instance.LobbyManager.LobbyTokenAnimControl.ShowReceivedTokenAnim();
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name, uGUIPanelManager.PanelState.Hide, true, false, false);

    }
}

public class UnLockItem : MonoBehaviour {

    [SerializeField]
    private GameObject vehicleObj, attachmentObj;

    [SerializeField]
    private Text vehicleNameText, vehicleSkillText, vehicleGunText, vehicleSpeedText, vehicleDurabilityText;

    [SerializeField]
    private Text attachmentNameText, attachmentDescText;

    [SerializeField]
    private Image rarityBg, gridStyle, attachmentImage, vehicleImage;

    /// <summary>
    /// Fills the attachment view and hides the vehicle view. Weapons use color index 0, and other
    /// attachments use Level - 1, so a level 3 part takes EnhancerRarityColor[2].
    /// </summary>
    public void UnlockAttachment(EquippableAttachment attachment) {
        vehicleObj.SetActive(false);
        attachmentObj.SetActive(true);

        attachmentNameText.text = attachment.Name;
        attachmentImage.sprite = UIController.Instance.GetEquipmentSprite(attachment.Model);
        gridStyle.sprite = UIController.Instance.GetGridStyleSprite(attachment.GridStyle);
        int colorIdx = 0;
        if (!(attachment is WeaponAttachment)) {
            colorIdx = attachment.Level - 1;
        }
        attachmentDescText.text = AttachmentLocalization.GetDescLocalization(attachment.Id);
        rarityBg.color = IxsaNia.Constants.RarityColor.EnhancerRarityColor[colorIdx];
    }

    /// <summary>
    /// Fills the vehicle view with the storage icon, name, skill, gun capacity, speed and armor.
    /// </summary>
    public void UnlockVehicle(MechVehicle vehicle) {
        vehicleObj.SetActive(true);
        attachmentObj.SetActive(false);

        vehicleImage.sprite = UIController.Instance.GetStorageIcon(vehicle.Id);
        vehicleNameText.text = vehicle.Name;
        vehicleSkillText.text = vehicle.VehicleSkill.SkillName;
        vehicleGunText.text = vehicle.GunCap.ToString();
        vehicleSpeedText.text = vehicle.Speed.Value.ToString();
        vehicleDurabilityText.text = vehicle.MaxArmor.Value.ToString();
    }
}


public class UnlockTitle : MonoBehaviour {

    [SerializeField]
    private Text title;

    private string vehicleTitle = "NEW VEHICLE";
    private string attachmentTitle = "NEW PARTS";

    /// <summary>
    /// Sets the header to the vehicle text when isVehicle is true, otherwise to the parts text.
    /// </summary>
    public void SetTitle(bool isVehicle) {
        if (isVehicle) {
            title.text = vehicleTitle;
        } else {
            title.text = attachmentTitle;
        }
    }

}
