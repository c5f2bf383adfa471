/*
 * Shows the next-level preview of a weapon attachment and sends its upgrade request. Init hides
 * old requirement rows. At maximum level it shows the current stats and hides the button.
 * Otherwise it computes next-level damage, attack and armor from a base asset created from the
 * weapon's Id, and lists the required currencies and items. The upgrade button checks player
 * level, a free upgrade slot and materials before calling the server. The response writes the new
 * balances, records the running upgrade and raises UpgradeStartEvent. While enabled, the view
 * rebuilds its requirement rows after each successful purchase.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GameSparks.Api.Responses;
using Mech.Data;
using IxsaNia;
using UnityEngine;
using UnityEngine.UI;

public class UpgradePartsView : MonoBehaviour
{
    /// <summary>
    /// Raised only after a successful upgrade response has updated the player's balances and
    /// upgrade record.
    /// </summary>
    public System.Action UpgradeStartEvent;

    /// <summary>
    /// Reused across calls; Init sets Length to 0 on both before appending, otherwise the title
    /// would keep growing with each Init.
    /// </summary>
    private StringBuilder titleStringBuilder = new StringBuilder();
    private StringBuilder timeStringBuilder = new StringBuilder();

    [SerializeField]
    private Button upgradeBtn;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text attackText;
    [SerializeField]
    private Text armorText;
    [SerializeField]
    private Text damageAdditionText;
    [SerializeField]
    private Text armorAdditionText;
    [SerializeField]
    private Text upgradeTimeText;
    [SerializeField]
    private GameObject requirementPrefab;
    [SerializeField]
    private Transform requirementRoot;

    /// <summary>
    /// Pool of requirement rows, created lazily and only deactivated between refreshes; row i shows
    /// requirement i of the target level.
    /// </summary>
    private List<UpgradeRequirement> requirementList;

    private string strTitleFormat = "UPGRADE TO LV.{0}";
    private string strMaxLevel = "MAXIMUM LEVEL";
    private string strAdditionFormat = "+{0}";
    private string strLvLimitFormat = "Player level {0} is required for upgrade";

    /// <summary>
    /// weapon is the player's instance passed to Init; originWeapon is a fresh asset for the same
    /// Id whose formula ranges feed the level calculations; upgradeData holds per-level
    /// requirements.
    /// </summary>
    private WeaponAttachment weapon;
    private WeaponAttachment originWeapon;
    private UpgradePartData upgradeData;


    private void Start()
    {
        upgradeBtn.onClick.AddListener(ClickUpgradeButton);
    }

    private void OnEnable()
    {
        // Subscribed only while enabled, so only a live view reacts to purchases; OnDisable checks
        // the controller instance for null before unsubscribing.
        IAPController.Instance.PurchaseSeccessEvent += PurchasedCallback;
    }

    private void OnDisable()
    {
        if (IAPController.Instance != null)
        {
            IAPController.Instance.PurchaseSeccessEvent -= PurchasedCallback;
        }
    }

    public void Init(EquippableAttachment attachment)
    {
        // The cast throws InvalidCastException when the attachment is not a WeaponAttachment.
        this.weapon = (WeaponAttachment)attachment;

        titleStringBuilder.Length = 0;
        timeStringBuilder.Length = 0;

        // Rows from an earlier attachment are hidden first, including on the max-level path, which
        // shows no requirements.
        ClearRequirementRoot();

        bool isMaxLv = IsMaxLevel(attachment);
        
        this.originWeapon = (WeaponAttachment)new Util.EquippableAttachmentDataAssetCreateRequest(weapon.Id).CreatedAsset;

        // No next level exists, so the button is hidden and the weapon's current values are shown
        // instead.
        if (isMaxLv)
        {
            upgradeBtn.gameObject.SetActive(false);
            ShowAttachmentData(weapon);
            return;
        }

        // An earlier max-level Init on this view may have hidden the button.
        if (!upgradeBtn.gameObject.activeInHierarchy)
        {
            upgradeBtn.gameObject.SetActive(true);
        }

        // At Level 4 the title reads "UPGRADE TO LV.5".
        titleText.text = titleStringBuilder.AppendFormat(strTitleFormat, (weapon.Level + 1).ToString()).ToString();

        // Damage comes from the base asset's formula and its min/max range at the current and next
        // level, and the cast truncates each result to an int.
        int currentDmg = (int)Formula.Calculation(originWeapon.Spec.Damage.FormulaId, weapon.Level, weapon.MaxLevel, originWeapon.Spec.Damage.Max, originWeapon.Spec.Damage.Min);
        int upgradeDmg = (int)Formula.Calculation(originWeapon.Spec.Damage.FormulaId, weapon.Level + 1, weapon.MaxLevel, originWeapon.Spec.Damage.Max, originWeapon.Spec.Damage.Min);
        int upgradeArmor = (int)Formula.Calculation(originWeapon.MaxArmor.FormulaId, weapon.Level + 1, weapon.MaxLevel, originWeapon.MaxArmor.Max, originWeapon.MaxArmor.Min);

        // Attack combines damage with ammo, fire rate and reload time; the shown gain is the
        // difference, so a current 120 and next 135 give "+15".
        int currentAttack = Formula.CalculationAttack(currentDmg, originWeapon.Spec.MaxAmmo, originWeapon.Spec.FireRate, originWeapon.Spec.ReloadTime);
        int upgradeAttack = Formula.CalculationAttack(upgradeDmg, originWeapon.Spec.MaxAmmo, originWeapon.Spec.FireRate, originWeapon.Spec.ReloadTime);

        attackText.text = upgradeAttack.ToString();
        armorText.text = upgradeArmor.ToString();

        damageAdditionText.text = string.Format(strAdditionFormat, (upgradeAttack - currentAttack).ToString());
        // The armor gain compares the next-level formula value with the weapon's current
        // MaxArmor.Value, not with a formula value at the current level.
        armorAdditionText.text = string.Format(strAdditionFormat, (upgradeArmor - weapon.MaxArmor.Value).ToString());

        // Without upgrade data, the time text keeps its previous contents and no requirement rows
        // are shown.
        upgradeData = new Util.UpgradeDataAssetCreateRequest(weapon.Id).CreatedAsset;
        if (upgradeData != null)
        {
            upgradeTimeText.text = GameMain.Instance.Player.PlayerUpgrade.PreviewUpgradeTimeString(weapon.Id, weapon.Level + 1);
            SetupUpgrdeRequirementItems(weapon.Level + 1);
        }else{
            Debug.LogError("upgradeData == null");
        }
    }

    /// <summary>
    /// True only when Level equals MaxLevel exactly; a level above MaxLevel reports false.
    /// </summary>
    public bool IsMaxLevel(EquippableAttachment attachment)
    {
        if (attachment.Level == attachment.MaxLevel)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The title switches to the max-level text, the stats come straight from the player's weapon,
    /// and the addition and time fields are emptied.
    /// </summary>
    private void ShowAttachmentData(WeaponAttachment weapon)
    {
        titleText.text = strMaxLevel;

        int currentAttack = Formula.CalculationAttack(weapon.Spec.Damage.Value, weapon.Spec.MaxAmmo, weapon.Spec.FireRate, weapon.Spec.ReloadTime);

        attackText.text = weapon.Spec.Damage.Value.ToString();
        armorText.text = weapon.MaxArmor.Value.ToString();
        damageAdditionText.text = string.Empty;
        armorAdditionText.text = string.Empty;
        upgradeTimeText.text = string.Empty;
    }

    private void SetupUpgrdeRequirementItems(int level)
    {
        // The requirements are looked up by the target level, so the upgrade data must hold an
        // entry for that level.
        var requirements = upgradeData.UpgradeRequirement[level].Requirement;

        if (requirements == null || requirements.Length == 0)
        {
            return;
        }

        int count = requirements.Length;
        // Up to three rows are centred by a top-centre pivot; with more rows the pivot is
        // top-left, so the rows extend from the left edge.
        if (count <= 3)
        {
            ((RectTransform)requirementRoot).pivot = new Vector2(0.5f, 1f);
        }
        else
        {
            ((RectTransform)requirementRoot).pivot = new Vector2(0f, 1f);
        }

        if (requirementList == null)
        {
            requirementList = new List<UpgradeRequirement>();
        }

        Sprite icon = null;

        for (int i = 0; i < count; i++)
        {
            // A row is instantiated only when the pool is shorter than the requirement count;
            // otherwise the existing row is reused and re-shown by its Init.
            if (i >= requirementList.Count)
            {
                GameObject subObj = GameObject.Instantiate(requirementPrefab, requirementRoot);
                subObj.transform.localScale = Vector3.one;
                requirementList.Add(subObj.GetComponent<UpgradeRequirement>());
            }
            
            bool isEnough = false;
            // IDs below 1000 are treated as currencies and cast to CurrencyType; 1000 and above
            // are items, whose icon is looked up by the ID as a string.
            if(requirements[i].ID < 1000)
            {
                isEnough = GameMain.Instance.Player.IsEnoughCurrency((CurrencyType)requirements[i].ID, requirements[i].Amount);
                icon = UIController.Instance.GetCurrencyIcon(requirements[i].ID);
            }
            else
            {
                isEnough = GameMain.Instance.Player.IsEnoughItem(requirements[i].ID, requirements[i].Amount);
                icon = UIController.Instance.GetMaterialsIcon(requirements[i].ID.ToString());
            }

            requirementList[i].Init(icon, requirements[i].Amount, isEnough);
        }
    }

    /// <summary>
    /// Rows are only deactivated, so SetupUpgrdeRequirementItems can reuse them.
    /// </summary>
    private void ClearRequirementRoot()
    {
        if (requirementList == null)
        {
            return;
        }
        
        int count = requirementList.Count;
        for (int i = 0; i < count; i++)
        {
            requirementList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The checks stop at the first failure and show a warning. A player at level 4 cannot upgrade
    /// a weapon to level 5, and a free upgrade slot and enough materials are also needed.
    /// </summary>
    private void ClickUpgradeButton()
    {
        if (GameMain.Instance.Player.Level < (weapon.Level + 1))
        {
            string msg = string.Format(strLvLimitFormat, (weapon.Level + 1).ToString());
            UIController.Instance.FadeOutModal.ShowWarningMsg(msg);
            return;
        }

        if (!GameMain.Instance.Player.PlayerUpgrade.CheckEmptyUpgradeSlot())
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("There is no upgrade slot");
            return;
        }

        if (!UpgradeCounter.Instance.IsEnoughMaterial(weapon.Id, weapon.Level + 1))
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Not Enough Materials");
            return;
        }

        // The tutorial advances before the request is sent; the result arrives in
        // UpgradeWeaponResponse.
        if (TutorialController.Instance != null) TutorialController.Instance.CallNext(upgradeBtn.gameObject);
        GameSparksManager.Instance.UpgradeWeapon(weapon.PlayerPartId, UpgradeWeaponResponse);
    }

    private void UpgradeWeaponResponse(LogEventResponse response)
    {
        // On error, the message is shown and the loading screen dismissed without touching local
        // player data.
        if (response.HasErrors)
        {
            GameSparksManager.Instance.ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
            ConnectLoadingScreen.Instance.LoadingCompleted();
            return;
        }

        if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeWeapon))
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:" + TutorialChapter.UpgradeWeapon.ToString() + ":5");
            GameSparksManager.Instance.TutorialProgress(null,true, TutorialChapter.UpgradeWeapon.ToString(),5);
        }

        GameSparks.Core.GSData data = response.ScriptData;
        // GetInt, GetLong and GetBoolean return nullable values; missing keys fall back to 0 or
        // false.
        int playerPartId = data.GetInt("playerPartId") == null ? 0 : data.GetInt("playerPartId").Value;
        int dataId = data.GetInt("DataId") == null ? 0 : data.GetInt("DataId").Value;
        long endTime = data.GetLong("endTime") == null ? 0 : data.GetLong("endTime").Value;
        bool freeInstant = data.GetBoolean("freeInstant") != null ? data.GetBoolean("freeInstant").Value : false;

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Upgrade:Attachment:" + dataId);

        // Each entry carries an Id and the balance reported by the server, and the local balance
        // is overwritten with that amount.
        List<GameSparks.Core.GSData> listItem = response.ScriptData.GetGSDataList("items");

        if (listItem != null)
        {
            for (int i = 0; i < listItem.Count; i++)
            {
                // The .Value reads throw when an entry lacks Id or Amount.
                int id = listItem[i].GetInt("Id").Value;
                int amount = listItem[i].GetInt("Amount").Value;
                int value = 0;
                // Metal and Gems have their own save methods; every other id is treated as a
                // material item.
                if (id == (int)CurrencyType.Metal)
                {
                    // Analytics value is the absolute difference between the balance read before
                    // saving and the reported amount.
                    value = System.Math.Abs(GameMain.Instance.Player.Metal - amount);
                    GameMain.Instance.Player.SavePlayerMetal(amount);
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                        GameAnalyticsSDK.GAResourceFlowType.Sink,
                        "Metal",
                        value,
                        "Upgrade",
                        dataId.ToString());
                }
                else if (id == (int)CurrencyType.Gems)
                {
                    // Holding 500 gems with 450 reported gives a sink value of 50.
                    value = System.Math.Abs(GameMain.Instance.Player.Gems - amount);
                    GameMain.Instance.Player.SavePlayerGems(amount);
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                        GameAnalyticsSDK.GAResourceFlowType.Sink,
                        "Gems",
                        value,
                        "Upgrade",
                        dataId.ToString());
                }
                else
                {
                    // Items follow the same pattern: a current amount of 12 with 7 reported
                    // records 5 consumed.
                    value = System.Math.Abs(GameMain.Instance.Player.GetItemAmount(id) - amount);
                    GameMain.Instance.Player.UpdatePlayeItems(id, amount);
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                        GameAnalyticsSDK.GAResourceFlowType.Sink,
                        "Material",
                        value,
                        "Upgrade",
                        dataId.ToString());
                }
            }
        }

        // Records the upgrade to weapon.Level + 1 with the server's end time and free-instant
        // flag, so weapon must still be the attachment that was sent.
        GameMain.Instance.Player.PlayerUpgrade.AddUpgradeData(dataId, playerPartId, weapon.Level + 1, endTime, freeInstant);

        // Listeners run only after the player data has been updated.
        if (UpgradeStartEvent != null)
        {
            UpgradeStartEvent.Invoke();
        }

        ConnectLoadingScreen.Instance.LoadingCompleted();
    }

    /// <summary>
    /// Balances may have changed after a purchase, so the rows are rebuilt for the same target
    /// level; this relies on Init having already set weapon.
    /// </summary>
    private void PurchasedCallback(bool success)
    {
        if (!success)
        {
            return;
        }

        ClearRequirementRoot();
        SetupUpgrdeRequirementItems(weapon.Level + 1);
    }
}
