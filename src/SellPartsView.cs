/*
 * Shows the materials an equipment part yields when sold, and performs the sale on the server.
 * Init looks up the part's sale table by id and fills pooled RewardItem rows for its level. The
 * sell button sends a decompose request, and DecomposeResponse applies the result to the local
 * player. It removes the part, credits currencies and items, logs analytics, shows the reward
 * popup and raises SellSuccessEvent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class SellPartsView : MonoBehaviour
{
    public System.Action SellSuccessEvent;

    [SerializeField]
    private Button sellButton;
    [SerializeField]
    private GameObject materialPrefab;
    [SerializeField]
    private Transform materialsRoot;
    [SerializeField]
    private ScrollRect scrollRect;

    private Mech.Data.EquippableAttachment attachment;
    List<RewardItem> rewardItemList = new List<RewardItem>();

    void Start()
    {
        sellButton.onClick.AddListener(ClickSellButton);
    }

    public void Init(Mech.Data.EquippableAttachment attachment)
    {
        this.attachment = attachment;
        SellPartData data = new Util.SellDataAssetCreateRequest(attachment.Id, false).CreatedAsset;

        // A level missing from the sale table only logs a warning, and rows shown earlier are left
        // as they are.
        if (data.ObtainItems.ContainsKey(attachment.Level))
        {
            SetMaterials(data.ObtainItems[attachment.Level]);
        }
        else
        {
            Debug.LogWarning((attachment.Id.ToString() + "_Invalid Attachment Level: " + attachment.Level.ToString()));
        }
    }

    void SetMaterials(ObtainItem[] items)
    {
        RewardItem item = null;

        ClearRoot();
        // The list becomes scrollable only with more than three materials.
        scrollRect.enabled = items.Length > 3;
        for (int i = 0; i < items.Length; ++i)
        {
            // Rows are created only when the list needs more than before. ClearRoot has hidden
            // them all, and RewardItem.Init shows each row that is used again.
            if (rewardItemList.Count <= i)
            {
                GameObject obj = Instantiate(materialPrefab);
                obj.transform.SetParent(materialsRoot);
                obj.transform.localScale = Vector3.one;
                item = obj.GetComponent<RewardItem>();
                rewardItemList.Add(item);
            }
            rewardItemList[i].Init(items[i].ID, items[i].Amount, items[i].Percent);
        }
    }

    void ClearRoot()
    {
        for (int i = 0; i < rewardItemList.Count; ++i)
        {
            rewardItemList[i].gameObject.SetActive(false);
        }
    }

    void ClickSellButton()
    {
        GameSparksManager.Instance.DecomposeAttachment(attachment.Id, attachment.PlayerPartId, DecomposeResponse);
    }

    void DecomposeResponse(GameSparks.Api.Responses.LogEventResponse response)
    {
        // On error, the message is shown, the loading screen is closed, and no local data changes.
        if (response.HasErrors)
        {
            GameSparksManager.Instance.ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
            ConnectLoadingScreen.Instance.LoadingCompleted();
            return;
        }

        string enhanceStr = string.Empty;

        // The analytics event name is Sell:<kind>:<id>. An enhancer uses its first enhancement's
        // Enhance value as the kind, and anything that is neither an enhancer nor a weapon counts
        // as a shield.
        if (attachment is Mech.Data.AttachmentEnhancer)
        {
            enhanceStr = ((Mech.Data.AttachmentEnhancer)attachment).AttachmentEnhancement.Enhancements[0].Enhance.ToString() + ":";
        }
        else if (attachment is Mech.Data.WeaponAttachment)
        {
            enhanceStr = "Weapon:";
        }
        else
        {
            enhanceStr = "Shield:";
        }
        GameAnalytics.NewDesignEvent("Sell:"+ enhanceStr + attachment.Id.ToString(), 1f);

        GameSparks.Core.GSData data = response.ScriptData;
        // The inventory UI entry is removed using the PlayerPartId the server returns, while the
        // player data is filtered by the local attachment's PlayerPartId.
        int playerPartId = data.GetGSData("attachmentRemove").GetInt("PlayerPartId").Value;

        // Remove item from player inventories
        Mech.Data.EquippableAttachment[] parts = GameMain.Instance.Player.InventoryParts.Where(x => x.PlayerPartId != attachment.PlayerPartId).ToArray();
        GameMain.Instance.Player.SetInventoryParts(parts);
        UIController.Instance.HangarScreen.InventoryManager.RemoveInventoryAttachment(playerPartId);

        // Get current item rewards list
        List<GameSparks.Core.GSData> items = data.GetGSDataList("items");
        List<GameSparks.Core.GSData> rewardList = data.GetGSDataList("rewardList");

        for (int i = 0; i < items.Count; ++i)
        {
            int _id = items[i].GetInt("Id").Value;
            int _amount = items[i].GetInt("Amount").Value;
            // Ids below 1000 are currencies, of which only Metal and Gems are saved and other such
            // ids are skipped; ids from 1000 up are items.
            if (_id < 1000)
            {
                if (_id == (int)IxsaNia.CurrencyType.Metal)
                {
                    GameMain.Instance.Player.SavePlayerMetal(_amount);
                }
                else if (_id == (int)IxsaNia.CurrencyType.Gems)
                {
                    GameMain.Instance.Player.SavePlayerGems(_amount);
                }
            }
            else
            {
                GameMain.Instance.Player.UpdatePlayeItems(_id, _amount);
            }
        }

        // The popup's rewards come from a separate server list, not from the items credited above.
        // In analytics, every id below 1000 is logged as Metal.
        RewardData[] rewards = new RewardData[rewardList.Count];
        for (int i = 0; i < rewards.Length; ++i)
        {
            rewards[i] = new RewardData(rewardList[i].GetInt("Id").Value, rewardList[i].GetInt("Amount").Value);

            if (rewards[i].Id < 1000)
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Metal", rewards[i].Amount, "Crafting", attachment.Id.ToString());
            else
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Material", rewards[i].Amount, "Crafting", attachment.Id.ToString());
        }
        // Show reward popup window
        UIController.Instance.ItemAcquiredView.ShowItemAcquired(rewards);

        if (SellSuccessEvent != null)
            SellSuccessEvent();


        // The loading screen is closed last, after the popup is shown and listeners are notified.
        ConnectLoadingScreen.Instance.LoadingCompleted();
    }

}
