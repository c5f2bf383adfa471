/*
 * Drives a modal that previews upgrading a weapon attachment or a vehicle to a given level, then
 * sends the upgrade request. One of the two Set...UpgradeInfo methods must run first. It switches
 * to the item or vehicle layout and stores the data id, the player's part id and the target level
 * in fields. It also loads the definition and upgrade data, shows each stat at the target level
 * with its gain over the level below, builds the requirement rows and shows the panel. The upgrade
 * button reads those stored fields to pick the server call. The reply handlers save the player's
 * new balances and upgrade record, refresh the lobby and hide the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemUpgradeModal : ModalBackEvent
{
    [SerializeField]
    private Image itemImage;
    [SerializeField]
    private Image vehicleImage;
    [SerializeField]
    private GameObject itemRoot;
    [SerializeField]
    private GameObject vehicleRoot;
    [SerializeField]
    private GameObject requirementPrefab;
    [SerializeField]
    private RectTransform requirementRoot;
    [SerializeField]
    private LevelUpInfo itemLv;
    [SerializeField]
    private LevelUpInfo itemArmor;
    [SerializeField]
    private LevelUpInfo itemAttack;
    [SerializeField]
    private LevelUpInfo vehicleLv;
    [SerializeField]
    private LevelUpInfo vehicleDurability;
    [SerializeField]
    private LevelUpInfo vehicleSpeed;
    [SerializeField]
    private LevelUpInfo vehicleMaxSpeed;
    [SerializeField]
    private Text upgradeTime;
    [SerializeField]
    private Button upgradeBtn;
    [SerializeField]
    private Button closeBtn;

    /// <summary>
    /// Definition loaded by SetItemUpgradeInfo; the vehicle path leaves it untouched.
    /// </summary>
    private Mech.Data.EquippableAttachment item;
    /// <summary>
    /// Same object as item, seen through the weapon type so armor and damage specs can be read.
    /// </summary>
    private Mech.Data.WeaponAttachment weapon;

    private Mech.Data.MechVehicle vehicle;

    /// <summary>
    /// Per-level upgrade requirements for the current id; when null, SetRequirement shows no rows.
    /// </summary>
    private Mech.Data.UpgradePartData upgradeData;
    /// <summary>
    /// Pool of requirement rows kept across openings; it only grows, and unused rows are hidden
    /// rather than destroyed.
    /// </summary>
    private List<UpgradeRequirement> requirementList;

    /// <summary>
    /// id, playerPartId and nextLv are written by both Set methods and read later by Upgrade and
    /// the server reply handlers, so they must describe the item on screen.
    /// </summary>
    private int id;
    private int playerPartId;
    private int nextLv;

    void Start()
    {
        // Upgrade and Close are wired once here; BackEvent reuses the close button's listener.
        upgradeBtn.onClick.AddListener(Upgrade);
        closeBtn.onClick.AddListener(Close);
    }

    /// <summary>
    /// Weapon or Tool
    /// </summary>
    /// <param name="dataId"></param>
    public void SetItemUpgradeInfo(int dataId, int playerPartId, int nextLevel)
    {
        // Hides the vehicle widgets and shows the item ones before any value is filled in.
        CheckUpgradeItem(false);

        id = dataId;
        this.playerPartId = playerPartId;
        nextLv = nextLevel;

        // Each request object loads its asset on construction and exposes it through CreatedAsset.
        item = new Util.EquippableAttachmentDataAssetCreateRequest(dataId).CreatedAsset;
        weapon = (Mech.Data.WeaponAttachment)item;

        // Loaded by the same data id as the definition, so the requirements match the item shown.
        upgradeData = new Util.UpgradeDataAssetCreateRequest(id).CreatedAsset;

        itemImage.sprite = UIController.Instance.GetEquipmentSprite(item.Model);

        // Level set
        var oldLv = nextLevel - 1;
        // The level row shows the target level as its main value and the current level in its
        // second field, e.g. nextLevel 5 shows 5 and 4.
        itemLv.InitValue(oldLv, nextLevel);

        // Armor set
        var oldValue = Formula.Calculation(weapon.MaxArmor.FormulaId, oldLv, weapon.MaxArmor.MaxLevel,
            weapon.MaxArmor.Max, weapon.MaxArmor.Min);
        // Same formula and curve parameters at two levels; only the level argument differs.
        var newValue = Formula.Calculation(weapon.MaxArmor.FormulaId, nextLevel, weapon.MaxArmor.MaxLevel,
            weapon.MaxArmor.Max, weapon.MaxArmor.Min);
        // Gain is the target value minus the current one, e.g. 120 at the new level and 100 at the
        // old one shows 120 with +20.
        var increaseValue = newValue - oldValue;
        itemArmor.InitIncreaseValue(newValue, increaseValue);

        // Attack set
        oldValue = Formula.Calculation(weapon.Spec.Damage.FormulaId, oldLv, weapon.Spec.Damage.MaxLevel,
            weapon.Spec.Damage.Max, weapon.Spec.Damage.Min);
        newValue = Formula.Calculation(weapon.Spec.Damage.FormulaId, nextLevel, weapon.Spec.Damage.MaxLevel,
            weapon.Spec.Damage.Max, weapon.Spec.Damage.Min);
        // Attack combines damage with ammo, fire rate and reload time. Those three specs are the
        // same for both levels, so the shown gain comes only from the change in damage.
        var oldAttack = Formula.CalculationAttack(oldValue, weapon.Spec.MaxAmmo,
            weapon.Spec.FireRate, weapon.Spec.ReloadTime);
        var newAttack = Formula.CalculationAttack(newValue, weapon.Spec.MaxAmmo,
            weapon.Spec.FireRate, weapon.Spec.ReloadTime);
        increaseValue = newAttack - oldAttack;
        itemAttack.InitIncreaseValue(newAttack, increaseValue);

        // Time set
        upgradeTime.text = GameMain.Instance.Player.PlayerUpgrade.PreviewUpgradeTimeString(id, nextLv);

        // Must run after nextLv and upgradeData are set, since it reads both.
        SetRequirement();
        // The panel is shown only after every field is filled, so it never opens with stale
        // values.
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name,
            uGUIPanelManager.PanelState.Show, true, false);
    }

    /// <summary>
    /// Vehicle
    /// </summary>
    /// <param name="dataId"></param>
    public void SetVehicleUpgradeInfo(int dataId, int playerPartId, int nextLevel)
    {
        // Shows the vehicle widgets and hides the item ones.
        CheckUpgradeItem(true);

        id = dataId;
        this.playerPartId = playerPartId;
        nextLv = nextLevel;

        vehicle = new Util.VehicleDataAssetCreateRequest(dataId).CreatedAsset;

        upgradeData = new Util.UpgradeDataAssetCreateRequest(id).CreatedAsset;

        // The vehicle icon is looked up by data id rather than by a model, unlike the item path.
        vehicleImage.sprite = UIController.Instance.GetStorageIcon(dataId);

        // Level set
        var oldLv = nextLevel - 1;
        vehicleLv.InitValue(oldLv, nextLevel);

        // Armor set
        var oldValue = Formula.Calculation(vehicle.MaxArmor.FormulaId, oldLv, vehicle.MaxArmor.MaxLevel,
            vehicle.MaxArmor.Max, vehicle.MaxArmor.Min);
        var newValue = Formula.Calculation(vehicle.MaxArmor.FormulaId, nextLevel, vehicle.MaxArmor.MaxLevel,
            vehicle.MaxArmor.Max, vehicle.MaxArmor.Min);
        // Durability is read from the vehicle's MaxArmor curve and shown as new value plus gain.
        var increaseValue = newValue - oldValue;
        vehicleDurability.InitIncreaseValue(newValue, increaseValue);

        // Speed set
        oldValue = Formula.Calculation(vehicle.Speed.FormulaId, oldLv, vehicle.Speed.MaxLevel,
            vehicle.Speed.Max, vehicle.Speed.Min);
        newValue = Formula.Calculation(vehicle.Speed.FormulaId, nextLevel, vehicle.Speed.MaxLevel,
            vehicle.Speed.Max, vehicle.Speed.Min);
        // Speed gain uses the same new-minus-old rule as armor.
        increaseValue = newValue - oldValue;
        vehicleSpeed.InitIncreaseValue(newValue, increaseValue);

        // Max Speed set
        oldValue = Formula.Calculation(vehicle.MaxSpeed.FormulaId, oldLv, vehicle.MaxSpeed.MaxLevel,
            vehicle.MaxSpeed.Max, vehicle.MaxSpeed.Min);
        newValue = Formula.Calculation(vehicle.MaxSpeed.FormulaId, nextLevel, vehicle.MaxSpeed.MaxLevel,
            vehicle.MaxSpeed.Max, vehicle.MaxSpeed.Min);
        // Max speed follows the same pattern with its own curve.
        increaseValue = newValue - oldValue;
        vehicleMaxSpeed.InitIncreaseValue(newValue, increaseValue);

        // Time set
        upgradeTime.text = GameMain.Instance.Player.PlayerUpgrade.PreviewUpgradeTimeString(id, nextLv);

        SetRequirement();
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name,
            uGUIPanelManager.PanelState.Show, true, false);
    }

    /// <summary>
    /// Invoking the button's event runs the same Close listener a tap would, so back and the close
    /// button behave the same.
    /// </summary>
    public override void BackEvent()
    {
        closeBtn.onClick.Invoke();
    }

    private void SetRequirement()
    {
        // Hides every pooled row first, so a list shorter than the last one leaves no stale rows
        // visible.
        ClearRequirement();

        if (upgradeData == null)
        {
            return;
        }

        // Requirements are indexed by the target level, not the current one.
        var requirements = upgradeData.UpgradeRequirement[nextLv].Requirement;

        if (requirements == null || requirements.Length == 0)
        {
            return;
        }

        if (requirementList == null)
        {
            requirementList = new List<UpgradeRequirement>();
        }

        Sprite sprite = null;
        for (int i = 0; i < requirements.Length; i++)
        {
            // A new row is created only when the pool has fewer rows than this list needs;
            // otherwise the existing row at index i is reused.
            if (i >= requirementList.Count)
            {
                GameObject go = Instantiate(requirementPrefab, requirementRoot);
                // Scale is reset after parenting so the row shows at its own size inside
                // requirementRoot.
                go.transform.localScale = Vector3.one;
                requirementList.Add(go.GetComponent<UpgradeRequirement>());
            }
            
            var enought = false;
            // IDs below 1000 are treated as currencies: cast to CurrencyType and given a currency
            // icon. Larger IDs are checked as inventory items, with the icon looked up by the ID's
            // string form.
            if (requirements[i].ID < 1000)
            {
                enought = GameMain.Instance.Player.IsEnoughCurrency(
                    (IxsaNia.CurrencyType)requirements[i].ID, requirements[i].Amount);

                sprite = UIController.Instance.GetCurrencyIcon(requirements[i].ID);
            }
            else
            {
                enought = GameMain.Instance.Player.IsEnoughItem(
                    requirements[i].ID, requirements[i].Amount);

                sprite = UIController.Instance.GetMaterialsIcon(requirements[i].ID.ToString());
            }

            // Each row gets its icon, the required amount and whether the player currently has
            // enough.
            requirementList[i].Init(sprite, requirements[i].Amount, enought);
        }
    }

    private void ClearRequirement()
    {
        if (requirementList == null)
        {
            return;
        }

        for (int i = 0; i < requirementList.Count; i++)
        {
            requirementList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only one of the two layouts is active at a time; isVehicle selects which.
    /// </summary>
    private void CheckUpgradeItem(bool isVehicle)
    {
        itemImage.gameObject.SetActive(!isVehicle);
        itemRoot.SetActive(!isVehicle);

        vehicleImage.gameObject.SetActive(isVehicle);
        vehicleRoot.SetActive(isVehicle);
    }

    private void Upgrade()
    {
        // Checked locally before any request; on failure the player is warned and the modal closes
        // without contacting the server.
        if (!UpgradeCounter.Instance.IsEnoughMaterial(id, nextLv))
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Not Enough Materials");
            Close();
            return;
        }

        // The id range picks the call. Below 10000 goes to the mech upgrade, which takes the
        // target level and returns a success flag. Other ids go to the weapon upgrade, which sends
        // only the part id and returns the full response.
        if (id < 10000)
        {
            GameSparksManager.Instance.UpgradeMech(playerPartId, nextLv, UpgradeVehicleCB);
        }
        else
        {
            GameSparksManager.Instance.UpgradeWeapon(playerPartId, UpgradeWeaponResponse);
        }
    }

    private void Close()
    {
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name,
            uGUIPanelManager.PanelState.Hide, true, false);
    }

    private void UpgradeVehicleCB(bool success)
    {
        // On failure the modal stays open and nothing is refreshed.
        if (!success)
        {
            return;
        }

        UIController.Instance.LobbyManager.CheckUpgrade();
        Close();
    }

    private void UpgradeWeaponResponse(GameSparks.Api.Responses.LogEventResponse response)
    {
        // On error the message is shown and the loading screen is ended, but the modal stays open
        // and no player data changes.
        if (response.HasErrors)
        {
            GameSparksManager.Instance.ConnectionErrorMsg(
                response.Errors.JSON, response.Errors.GetString("error"));
            ConnectLoadingScreen.Instance.LoadingCompleted();
            return;
        }

        var scriptData = response.ScriptData;

        // This local shadows the field; the server's value is what gets recorded below. Missing
        // fields fall back to 0, or false for freeInstant.
        int playerPartId = scriptData.GetInt("playerPartId").HasValue == false ?
            0 : scriptData.GetInt("playerPartId").Value;

        // Comparing the nullable result to null is the same test as HasValue used on the other
        // fields.
        int dataId = scriptData.GetInt("DataId") == null ? 0 : scriptData.GetInt("DataId").Value;
        long endTime = !scriptData.GetLong("endTime").HasValue
            ? 0
            : scriptData.GetLong("endTime").Value;

        bool instant = scriptData.GetBoolean("freeInstant").HasValue ?
            scriptData.GetBoolean("freeInstant").Value : false;


        // The analytics event is keyed by the data id the server returned, not by the modal's id
        // field.
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Upgrade:Attachment:" + dataId, 1);

        var itemDatas = response.ScriptData.GetGSDataList("items");
        // With no items list no balances change, but the upgrade is still recorded below.
        if (itemDatas != null)
        {
            for (int i = 0; i < itemDatas.Count; i++)
            {
                int itemId = itemDatas[i].GetInt("Id").Value;
                int amount = itemDatas[i].GetInt("Amount").Value;
                int costAmount = 0;

                // Amount is a new balance that is saved, and the logged cost is the absolute
                // difference between the player's balance read before that and that amount.
                if (itemId == (int)IxsaNia.CurrencyType.Metal) // metal
                {
                    costAmount = System.Math.Abs(GameMain.Instance.Player.Metal - amount);
                    GameMain.Instance.Player.SavePlayerMetal(amount);
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                        GameAnalyticsSDK.GAResourceFlowType.Sink, "Metal", costAmount, "Upgrade", dataId.ToString());
                }
                else if (itemId == (int)IxsaNia.CurrencyType.Gems) // gem
                {
                    costAmount = System.Math.Abs(GameMain.Instance.Player.Gems - amount);
                    GameMain.Instance.Player.SavePlayerGems(amount);
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                        GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", costAmount, "Upgrade", dataId.ToString());
                }
                else
                {
                    costAmount = System.Math.Abs(GameMain.Instance.Player.GetItemAmount(itemId) - amount);
                    GameMain.Instance.Player.UpdatePlayeItems(itemId, amount);
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                        GameAnalyticsSDK.GAResourceFlowType.Sink, "Material", costAmount, "Upgrade", dataId.ToString());
                }
            }
        }

        // Uses nextLv from the modal's state, so the reply must arrive while the modal still holds
        // the request that was sent.
        GameMain.Instance.Player.PlayerUpgrade.AddUpgradeData(dataId, playerPartId, nextLv, endTime, instant);

        // The lobby's upgrade state is refreshed before the modal hides and the loading screen
        // ends.
        UIController.Instance.LobbyManager.CheckUpgrade();
        Close();
        ConnectLoadingScreen.Instance.LoadingCompleted();
    }
}
