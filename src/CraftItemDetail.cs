/*
 * Drives the craft detail panel for one attachment. It shows the attachment either as a list of
 * stat rows or as a spinning 3D preview, lists the materials the recipe needs, and sends the craft
 * request to GameSparks. InitDetail must run first: it caches the preview objects, fills stat rows
 * that are created once and reused on later calls, and passes the recipe to SetRequirement, which
 * stores it for CraftAttachment and PurchasedCallback. DisplayStatsOrModel switches views, and
 * Update spins the model only while the preview is shown. A successful server response updates the
 * inventory from the returned totals, sends analytics, fires OnCraftSuccess and refreshes the
 * requirement rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Mech.Data;
using GameAnalyticsSDK;
using GameSparks.Api.Responses;
using GameSparks.Core;
using IxsaNia;
using DraraVan;

public class CraftItemDetail : MonoBehaviour
{
    [SerializeField] Button craftButton;
    /// <summary>
    /// Invoked after a successful craft response, once inventory and analytics are updated and
    /// before the requirement rows are refreshed.
    /// </summary>
    public Action OnCraftSuccess;                               // Callback

    [SerializeField] Button previewButton;
    [SerializeField] Button statButton;
    [SerializeField] GameObject statOn;
    [SerializeField] GameObject previewOn;
    [SerializeField] Text statText;
    [SerializeField] Text previewText;
    [SerializeField] Text requireLvText;
    [SerializeField] Transform listRoot;
    [SerializeField] GameObject descStatPrefab;
    [SerializeField] GameObject basicStatPrefab; // single stat prefab
    [SerializeField] GameObject basicDoubleStatPrefab;
    [SerializeField] GameObject enhanceStatPrefab;
    [SerializeField] GameObject requirePrefab; // MaterialItem PREFAB
    [SerializeField] GameObject buildBtnLabel;
    [SerializeField] RectTransform requireRoot;
    [SerializeField] GameObject statsObject;
    [SerializeField] GameObject craftLimit;
    [SerializeField] SwitchColor switchBtnColor;
    // error message object
    [SerializeField] GameObject warningMsgObj;
    [SerializeField] GameObject RequirementObj;

    /// <summary>
    /// Holds the most recently instantiated prefab. CreateStatObject and SetRequirement overwrite
    /// it, so callers read its component right after creating it.
    /// </summary>
    GameObject prefabObject;
    /// <summary>
    /// Found by tag on first use. It is shown only in preview mode, and its child "AttachmentRoot"
    /// is cached in modelRoot, which DisplayModel and Update rely on.
    /// </summary>
    GameObject previewObject;
    Transform modelRoot;
    WeaponAttachment weapon;
    EquippableAttachment attachment;
    ItemDetailDesc description;
    ItemDetailStat rarityStat;
    ItemDetailStat armorStat;
    ItemDetailStat damageStat;
    ItemDetailDoubleStat reload_fireRateStat;
    ItemDetailDoubleStat ammo_rangeStat;
    ItemDetailEnhanceStat enhanceStat;
    ItemDetailEnhanceStat randomEnhanceStat;
    /// <summary>
    /// Pool of requirement rows, reused across InitDetail calls. It only grows; rows beyond the
    /// current recipe are hidden.
    /// </summary>
    List<MaterialItem> reqItemList = new List<MaterialItem>();

    GameObject partPrefab;
    LocatePosition locatePos;
    /// <summary>
    /// Set only through SetRequirement, which InitDetail calls only for available recipes, so it
    /// stays null until an available recipe has been shown.
    /// </summary>
    CraftRequirement requirement;
    CraftRequirementItem requirementItem;
    AttachmentHitpointHUD hitpointHUD;
    Vector3 rootPosition;
    Vector3 modelPosition;
    /// <summary>
    /// Starts false, so the first DisplayStatsOrModel(true) from InitDetail or OnDisable is not
    /// skipped by its early return.
    /// </summary>
    bool isStatView;
    string enhanceName;
    /// <summary>
    /// Accumulated yaw in degrees, seeded by DisplayModel and advanced by Update.
    /// </summary>
    float rotateY;
    Vector3 defaultModelRootAngle = new Vector3(0, 207, 0);
    string successMsgFormate = "SUCCESSFULLY CRAFTED {0}";
    float circleAngle = 360;
    /// <summary>
    /// Preview spin speed in degrees per second.
    /// </summary>
    int rotateSpeed = 35;

    // Editor event
    void Start()
    {
        // Listeners are added once, in Start, so they are not duplicated when the panel is
        // re-enabled.
        craftButton.onClick.AddListener(CraftAttachment);
        statButton.onClick.AddListener(StatAttachment);
        previewButton.onClick.AddListener(PreviewAttachment);
    }

    // IAP
    void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so purchases refresh the requirement rows only
        // while the panel is active.
        IAPController.Instance.PurchaseSeccessEvent += PurchasedCallback;
    }

    void OnDisable()
    {
        // Unsubscribes only if the controller still exists. It then switches back to stats view,
        // which destroys any preview model and hides the preview object if the preview was
        // showing.
        if (IAPController.Instance != null)
            IAPController.Instance.PurchaseSeccessEvent -= PurchasedCallback;
        DisplayStatsOrModel(true);
    }

    /// <summary>
    /// The parameter attachment shadows the field and is copied into it. The requirement parameter
    /// decides availability and is stored only through SetRequirement.
    /// </summary>
    public void InitDetail(EquippableAttachment attachment, CraftRequirement requirement)
    {
        if (previewObject == null)
            previewObject = GameObject.FindWithTag("CraftAttachmentPreview");
        if (modelRoot == null)
            modelRoot = previewObject.transform.Find("AttachmentRoot");

        this.attachment = attachment;

        // An unavailable recipe shows only the warning, hiding the requirement list, the
        // requirement root and the craft button.
        warningMsgObj.SetActive(!requirement.Available);
        RequirementObj.SetActive(requirement.Available);
        craftButton.gameObject.SetActive(requirement.Available);
        requireRoot.gameObject.SetActive(requirement.Available);

        if (requirement.Available)
        {
            // Example: player level 4 with LevelRequirement 5 disables the button, hides its label
            // and shows the limit with the text "5". At level 5 or above the button works.
            bool isAvailableBtn = GameMain.Instance.Player.Level >= requirement.LevelRequirement;
            // Disabling the Button component leaves it visible but ignores clicks.
            craftButton.enabled = isAvailableBtn;
            buildBtnLabel.SetActive(isAvailableBtn);
            craftLimit.SetActive(!isAvailableBtn);
            switchBtnColor.Switch(isAvailableBtn);
            if (!isAvailableBtn)
            {
                requireLvText.text = requirement.LevelRequirement.ToString();
            }

            SetRequirement(requirement);
        }

        // Forces stats view. Nothing changes if stats view is already showing.
        DisplayStatsOrModel(true);


        #region    display stats
        // disable enhance random stat
        if (randomEnhanceStat != null)
            randomEnhanceStat.gameObject.SetActive(false);

        // Description
        if (description == null)
        {
            // With the default sibling index of 0, no reordering happens, so description, rarity
            // and armor are appended in creation order.
            CreateStatObject(descStatPrefab);
            description = prefabObject.GetComponent<ItemDetailDesc>();
        }
        description.SetDescription(AttachmentLocalization.GetDescLocalization(attachment.Id));
        // Rarity
        if (rarityStat == null)
        {
            CreateStatObject(basicStatPrefab);
            rarityStat = prefabObject.GetComponent<ItemDetailStat>();
        }
        // Armor
        if (armorStat == null)
        {
            CreateStatObject(basicStatPrefab);
            armorStat = prefabObject.GetComponent<ItemDetailStat>();
        }
        // The cast truncates, e.g. a MaxArmor of 120.7 shows as 120.
        armorStat.SetIntStat("ARMOR", (int)attachment.MaxArmor.Value);


        // Weapons hide rarity and the enhance row and show attack, reload/fire rate and
        // ammo/range. Rows created for one kind of attachment are hidden, not destroyed, when
        // another kind is shown.
        if (attachment is WeaponAttachment)
        {
            rarityStat.gameObject.SetActive(false);
            EnableWeaponStats(true);
            if (enhanceStat != null)
                enhanceStat.gameObject.SetActive(false);

            weapon = (WeaponAttachment)attachment;

            // Damage
            if (damageStat == null)
            {
                // listRoot.childCount is evaluated before the row is instantiated, so the index
                // equals the slot the new row is appended to and it stays last.
                CreateStatObject(basicStatPrefab, listRoot.childCount);
                damageStat = prefabObject.GetComponent<ItemDetailStat>();
            }
            // Attack combines damage, magazine size, fire rate and reload time through Formula.
            int damage = Formula.CalculationAttack(weapon.Spec.Damage.Value, weapon.Spec.MaxAmmo, weapon.Spec.FireRate, weapon.Spec.ReloadTime);
            damageStat.SetIntStat("ATTACK", damage);
            // Reload_FireRate
            if (reload_fireRateStat == null)
            {
                CreateStatObject(basicDoubleStatPrefab, listRoot.childCount);
                reload_fireRateStat = prefabObject.GetComponent<ItemDetailDoubleStat>();
            }
            reload_fireRateStat.SetLeftFloatStat("RELOAD", weapon.Spec.ReloadTime, "s");
            // Shown as 60 divided by FireRate, rounded to one decimal; e.g. a FireRate of 4 gives
            // 15 rpm.
            reload_fireRateStat.SetRightFloatStat("FIRE RATE", (float)Math.Round(60 / weapon.Spec.FireRate, 1), " rpm");
            // Ammo_Range
            if (ammo_rangeStat == null)
            {
                CreateStatObject(basicDoubleStatPrefab, listRoot.childCount);
                ammo_rangeStat = prefabObject.GetComponent<ItemDetailDoubleStat>();
            }
            ammo_rangeStat.SetLeftIntStat("AMMO", weapon.Spec.MaxAmmo);
            // Range is truncated to an int for display.
            ammo_rangeStat.SetRightIntStat("RANGE", (int)weapon.Spec.Range);
        }
        else
        {
            // Non-weapons show attachment.Level as rarity and hide any weapon rows.
            rarityStat.SetIntStat("RARITY", attachment.Level);
            EnableWeaponStats(false);


            // Enhance stat
            if (enhanceStat == null)
            {
                CreateStatObject(enhanceStatPrefab, listRoot.childCount);
                enhanceStat = prefabObject.GetComponent<ItemDetailEnhanceStat>();
            }

            // Enhancers show only their first enhancement, labelled by its type; Ammo, MaxArmor,
            // ATK and ReloadTime map to display names.
            if (attachment is AttachmentEnhancer)
            {
                AttachmentEnhanceProperty prop = ((AttachmentEnhancer)attachment).AttachmentEnhancement;
                if (prop != null && prop.Enhancements.Length > 0)
                {
                    if (prop.Enhancements[0].Enhance == EnhanceType.Ammo)
                        enhanceName = "AMMO";
                    else if (prop.Enhancements[0].Enhance == EnhanceType.MaxArmor)
                        enhanceName = "ARMOR";
                    else if (prop.Enhancements[0].Enhance == EnhanceType.ATK)
                        enhanceName = "ATTACK";
                    else if (prop.Enhancements[0].Enhance == EnhanceType.ReloadTime)
                        enhanceName = "RELOAD TIME";

                    enhanceStat.SetEnhanceInfo(true, enhanceName, prop.Enhancements[0]);
                }

                // random property
                if (attachment.Tier >= 3)
                {
                    if (randomEnhanceStat == null)
                    {
                        CreateStatObject(enhanceStatPrefab, listRoot.childCount);
                        randomEnhanceStat = prefabObject.GetComponent<ItemDetailEnhanceStat>();
                    }
                    randomEnhanceStat.SetRandomInfo();
                }
            }
            else if (attachment != null)
            {
                VehicleEnhanceProperty prop = attachment.VehicleEnhancement;
                if (prop != null && prop.Enhancements.Length > 0)
                {
                    // A None enhancement hides the row. The return only ends InitDetail, since
                    // this branch is its last step.
                    if (prop.Enhancements[0].Enhance == EnhanceType.None && enhanceStat != null)
                    {
                        enhanceStat.gameObject.SetActive(false);
                        return;
                    }

                    // WalkSpeed is the only vehicle enhancement given a label here.
                    if (prop.Enhancements[0].Enhance == EnhanceType.WalkSpeed)
                        enhanceName = "SPEED";

                    enhanceStat.SetEnhanceInfo(true, enhanceName, prop.Enhancements[0]);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Returns at once when the requested view is already active. Otherwise it updates the tab
    /// visuals, toggles the stats and preview objects, always destroys the current model, and
    /// builds a new one only for preview.
    /// </summary>
    public void DisplayStatsOrModel(bool displayStats)
    {
        if (isStatView == displayStats)
            return;

        isStatView = displayStats;

        CheckButtonState();

        // Looked up here as well because OnDisable can call this before InitDetail has run.
        if (previewObject == null)
            previewObject = GameObject.FindWithTag("CraftAttachmentPreview");

        if (statsObject.activeInHierarchy != displayStats)
            statsObject.SetActive(displayStats);

        // When no object carries the tag, previewObject stays null and this toggle is skipped.
        if (previewObject != null && previewObject.activeInHierarchy != !displayStats)
            previewObject.SetActive(!displayStats);

        ClearModel();
        if (!displayStats)
            DisplayModel();
    }

    public void ClearModel()
    {
        if (partPrefab != null)
        {
            // Destroyed at once rather than at the end of the frame. Unity's null check on the
            // destroyed object then reports null, so a repeated call does nothing.
            DestroyImmediate(partPrefab);
        }
    }

    void CheckButtonState()
    {
        // The active tab gets white text and the inactive one the dark text colour.
        statOn.SetActive(isStatView);
        previewOn.SetActive(!isStatView);
        statText.color = isStatView ? Color.white : IxsaNia.Constants.Color.DarkTextColor;
        previewText.color = !isStatView ? Color.white : IxsaNia.Constants.Color.DarkTextColor;
    }
    void DisplayModel()
    {
        // Every preview starts at yaw 207. rotateY is read back from it so the spin continues from
        // that angle.
        modelRoot.localRotation = Quaternion.Euler(defaultModelRootAngle);
        rotateY = modelRoot.eulerAngles.y;

        // Instantiates a copy of the pool entry keyed by attachment.Model, so the pooled original
        // is left untouched.
        partPrefab = Instantiate(AttachmentPool.Instance.Pool[attachment.Model]);
        partPrefab.SetActive(true);
        hitpointHUD = partPrefab.GetComponent<AttachmentHitpointHUD>();
        hitpointHUD.RemoveHUD();
        int childCount = partPrefab.transform.childCount;
        // Child parts are zeroed so they sit on the instance origin before the per-model offset is
        // applied.
        for (int i = 0; i < childCount; i++)
        {
            partPrefab.transform.GetChild(i).localPosition = Vector3.zero;
        }
        // Per-model offsets: one for the rotating root and one for the model inside it. locatePos
        // is reused for both lookups.
        locatePos = CraftPreviewLocateData.Instance.GetRootPosition(attachment.Model);
        rootPosition.Set(locatePos.X, locatePos.Y, locatePos.Z);
        locatePos = CraftPreviewLocateData.Instance.GetModelPosition(attachment.Model);
        modelPosition.Set(locatePos.X, locatePos.Y, locatePos.Z);

        modelRoot.localPosition = rootPosition;
        // Parented first so the scale, rotation and position below are relative to modelRoot.
        partPrefab.transform.SetParent(modelRoot);
        partPrefab.transform.localScale = Vector3.one;
        partPrefab.transform.localRotation = Quaternion.identity;
        partPrefab.transform.localPosition = modelPosition;
    }

    #region    Button callback event
    void StatAttachment()
    {
        DisplayStatsOrModel(true);
    }

    void PreviewAttachment()
    {
        DisplayStatsOrModel(false);
    }

    /// <summary>
    /// Checks the stored recipe and local stock before the server call; the result arrives in
    /// OnCraftAttachmentResponse.
    /// </summary>
    void CraftAttachment()
    {
        if (requirement == null)
        {
            UIController.Instance.ModalView.ShowModal("Invalid Craft ID: " + attachment.Id, null);
            return;
        }

        if (!IsEnoughMaterials(requirement))
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Not Enough Materials!");
            return;
        }

        // Check Tutorial
        if (TutorialController.Instance != null)
            TutorialController.Instance.CallNext(craftButton.gameObject);

        GameSparksManager.Instance.CraftAttachment(attachment.Id, OnCraftAttachmentResponse);
    }

    /// <summary>
    /// Both the error and the success path end with ConnectLoadingScreen.LoadingCompleted.
    /// </summary>
    void OnCraftAttachmentResponse(LogEventResponse response)
    {
        if (response.HasErrors)
        {
            GameSparksManager.Instance.ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
            Debug.LogError("Authenticate fail:" + response.Errors.JSON);
            ConnectLoadingScreen.Instance.LoadingCompleted();
            return;
        }

        string scriptJson = response.ScriptData.GetGSData("add-attachment").JSON;
        // The local attachment, built from the "add-attachment" data, shadows the field for the
        // rest of this method.
        var attachment = AttachmentFactory.CreateAttachment(JsonConvert.DeserializeObject<PlayerAttachment>(scriptJson));
        GameMain.Instance.Player.UpdateInventory(true, attachment);

        // Each entry carries the player's new total. The spent value is the difference from the
        // old total and is computed before saving. Example: Metal 500 with an amount of 350 logs a
        // sink of 150, then saves 350.
        List<GSData> JOSNitems = response.ScriptData.GetGSDataList("items");
        for (int i = 0; i < JOSNitems.Count; i++)
        {
            int id = JOSNitems[i].GetInt("Id").Value;
            int amount = JOSNitems[i].GetInt("Amount").Value;
            int value = 0;
            // IDs below 1000 are currencies; only Metal and Gems are applied, and other currency
            // IDs change nothing.
            if (id < 1000)
            {
                if (id == (int)CurrencyType.Metal)
                {
                    value = Math.Abs(GameMain.Instance.Player.Metal - amount);
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Metal", value, "Crafting", attachment.Id.ToString());
                    GameMain.Instance.Player.SavePlayerMetal(amount);
                }
                else if (id == (int)CurrencyType.Gems)
                {
                    value = Math.Abs(GameMain.Instance.Player.Gems - amount);
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Gems", value, "Crafting", attachment.Id.ToString());
                    GameMain.Instance.Player.SavePlayerGems(amount);
                }
            } else
            {
                value = Math.Abs(GameMain.Instance.Player.GetItemAmount(id) - amount);
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Material", value, "Crafting", attachment.Id.ToString());
                GameMain.Instance.Player.UpdatePlayeItems(id, amount);
            }
        }

        // Builds the design event; e.g. weapon 1234 gives "Craft:Weapon:1234", and an Ammo
        // enhancer gives "Craft:Ammo:1234". Attachments that are neither weapon nor enhancer are
        // labelled Shield.
        string attachType = string.Empty;
        if (attachment is AttachmentEnhancer)
        {
            // An AttachmentEnhancer without enhancements leaves attachType empty.
            AttachmentEnhanceProperty enhanceProp = ((AttachmentEnhancer)attachment).AttachmentEnhancement;
            if (enhanceProp != null && enhanceProp.Enhancements.Length > 0)
                attachType = enhanceProp.Enhancements[0].Enhance + ":";
        }
        else if (attachment is WeaponAttachment)
        {
            attachType = "Weapon:";
        }
        else
        {
            attachType = "Shield:";
        }
        GameAnalytics.NewDesignEvent("Craft:" + attachType + attachment.Id, 1);
        if (OnCraftSuccess != null)
            OnCraftSuccess();

        // Re-runs so each row's enough flag reflects the spent materials.
        SetRequirement(requirement);
        UIController.Instance.FadeOutModal.ShowMsg(string.Format(successMsgFormate, attachment.Name.ToUpper()));
        ConnectLoadingScreen.Instance.LoadingCompleted();

        // Crafting a weapon completes the BuyWeapon tutorial if the player still has it.
        if (attachment is WeaponAttachment)
        {
            if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyWeapon))
                GameSparksManager.Instance.TutorialProgress(null, true, TutorialChapter.BuyWeapon.ToString(), 99);
        }
    }
    #endregion


    /// <summary>
    /// The result is left in prefabObject. A siblingIndex of 0 means the row stays where
    /// Instantiate appended it.
    /// </summary>
    void CreateStatObject(GameObject prefab, int siblingIndex = 0)
    {
        prefabObject = Instantiate(prefab, listRoot);
        if (prefabObject != null)
        {
            prefabObject.transform.localScale = Vector3.one;
            if (siblingIndex != 0)
                prefabObject.transform.SetSiblingIndex(siblingIndex);
        }
    }

    /// <summary>
    /// Toggles only the weapon rows that have already been created.
    /// </summary>
    void EnableWeaponStats(bool enable)
    {
        if (damageStat != null)
            damageStat.gameObject.SetActive(enable);
        if (reload_fireRateStat != null)
            reload_fireRateStat.gameObject.SetActive(enable);
        if (ammo_rangeStat != null)
            ammo_rangeStat.gameObject.SetActive(enable);
    }


    /// <summary>
    /// An empty list returns true. For IDs below 1000, only Metal and Gems are checked, so other
    /// currency IDs pass. Items take the first inventory entry with a matching ID, and a missing
    /// entry fails.
    /// </summary>
    bool IsEnoughMaterials(CraftRequirement requirement)
    {
        int itemCount = requirement.RequirementItmes.Length;
        Item inventoryItem = null;
        for (int i = 0; i < itemCount; i++)
        {
            requirementItem = requirement.RequirementItmes[i];
            if (requirementItem.ID < 1000)
            {
                if (requirementItem.ID == (int)CurrencyType.Metal && GameMain.Instance.Player.Metal < requirementItem.Amount)
                    return false;
                else if (requirementItem.ID == (int)CurrencyType.Gems && GameMain.Instance.Player.Gems < requirementItem.Amount)
                    return false;
            }
            else
            {
                inventoryItem = GameMain.Instance.Player.Items.Where(x => x.ID == requirementItem.ID).FirstOrDefault();
                if (inventoryItem == null || inventoryItem.Amount < requirementItem.Amount)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Hides all pooled rows, then reuses or creates one row per requirement. Example: 4 pooled
    /// rows and a 2-item recipe reuse rows 0–1 and leave rows 2–3 hidden.
    /// </summary>
    void SetRequirement(CraftRequirement requirement)
    {
        this.requirement = requirement;

        // hide requirement items
        for (int i = 0; i < reqItemList.Count; i++)
        {
            reqItemList[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < requirement.RequirementItmes.Length; i++)
        {
            int itemId = requirement.RequirementItmes[i].ID;
            int amount = requirement.RequirementItmes[i].Amount;

            if (i < reqItemList.Count)
            {
                reqItemList[i].InitRequire(itemId, amount);
            }
            else
            {
                prefabObject = Instantiate(requirePrefab, requireRoot);
                if (prefabObject != null)
                {
                    prefabObject.transform.localScale = Vector3.one;
                    prefabObject.transform.localPosition = Vector3.zero;
                }
                MaterialItem item = prefabObject.GetComponent<MaterialItem>();
                item.InitRequire(itemId, amount);
                reqItemList.Add(item);
            }
            // check item is enough
            bool enough = false;
            // The same below-1000 split as IsEnoughMaterials, but checked through the player's
            // IsEnoughCurrency and IsEnoughItem.
            if (itemId < 1000)
            {
                enough = GameMain.Instance.Player.IsEnoughCurrency((CurrencyType)itemId, amount);
            }
            else
            {
                enough = GameMain.Instance.Player.IsEnoughItem(itemId, amount);
            }
            reqItemList[i].CheckEnough(enough);
        }
    }

    private void Update()
    {
        // Only the preview view spins the model.
        if (isStatView)
            return;

        // The modulo applies to the per-frame step (35 × 0.02 s = 0.7°), so rotateY keeps growing;
        // Quaternion.Euler accepts any angle.
        rotateY += rotateSpeed * Time.deltaTime % circleAngle;
        modelRoot.localRotation = Quaternion.Euler(0, rotateY, 0);
    }

    /// <summary>
    /// After a successful purchase, re-evaluates each row's enough flag for the stored recipe. It
    /// relies on SetRequirement having created at least one row per requirement item.
    /// </summary>
    void PurchasedCallback(bool success)
    {
        if (!success)
            return;

        // Does nothing before any recipe is stored or when the recipe lists no items.
        if (requirement == null || requirement.RequirementItmes.Length == 0)
            return;

        // All Item Resets
        for (int i = 0; i < requirement.RequirementItmes.Length; i++)
        {
            int itemId = requirement.RequirementItmes[i].ID;
            int amount = requirement.RequirementItmes[i].Amount;

            // check item is enough
            bool enough = false;
            if (itemId < 1000)
            {
                enough = GameMain.Instance.Player.IsEnoughCurrency((CurrencyType)itemId, amount);
            }
            else
            {
                enough = GameMain.Instance.Player.IsEnoughItem(itemId, amount);
            }
            reqItemList[i].CheckEnough(enough);
        }
    }
}
