/*
 * Shows the next-level preview of a vehicle and sends its upgrade request. Init stores the
 * vehicle's id, player part id and target level, then shows the title and time. It rebuilds the
 * requirement rows and lists only the stats that grow, reusing pooled rows. The confirm button
 * checks player level and materials before calling the server. On success the close button's
 * listeners run, while a flag stops the tutorial from stepping back. Successful purchases, handled
 * only while enabled, rebuild the requirement rows.
 */
using System.Collections.Generic;
using Mech.Data;
using IxsaNia;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeVehicleView : MonoBehaviour
{
    [SerializeField]
    private GameObject upgradePrefab;
    [SerializeField]
    private Transform upgradeRoot;
    [SerializeField]
    private GameObject resourcePrefab;
    [SerializeField]
    private Transform requirementRoot;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Button confirmBtn;
    [SerializeField]
    private Button closeBtn;

    /// <summary>
    /// Both lists are pools whose rows are hidden and reused, never destroyed; requirementList is
    /// created lazily, upgradeInfoList up front.
    /// </summary>
    private List<UpgradeRequirement> requirementList;
    private List<UpgradePropertyInfo> upgradeInfoList = new List<UpgradePropertyInfo>();

    private string titleFormat = "UPGRADE TO LV.{0}";
    private UpgradePartData upgradeData;
    private MechVehicle vehicleData;

    /// <summary>
    /// Set in Init, so the confirm and purchase handlers act on the vehicle shown last.
    /// </summary>
    private int id;
    private int vehiclePartId;
    private int newLevel;
    private string strLvLimitFormat = "Player level {0} is required for upgrade";
    /// <summary>
    /// True except during the close that follows a successful upgrade in the vehicle tutorial;
    /// CloseUpgradeView reads it.
    /// </summary>
    private bool callTutorialPrevious = true;

    private void Start()
    {
        confirmBtn.onClick.AddListener(UpgradeVehicle);
        closeBtn.onClick.AddListener(CloseUpgradeView);
    }

    private void OnEnable()
    {
        IAPController.Instance.PurchaseSeccessEvent += PurchasedCallback;
    }

    private void OnDisable()
    {
        if (IAPController.Instance != null)
        {
            IAPController.Instance.PurchaseSeccessEvent -= PurchasedCallback;
        }
    }

    public void Init(MechVehicle vehicle)
    {
        // Only stats that grow are shown again, so every stat row is hidden first.
        for (int i = 0; i < upgradeInfoList.Count; i++)
        {
            upgradeInfoList[i].gameObject.SetActive(false);
        }

        id = vehicle.Id;
        vehiclePartId = vehicle.PlayerPartId;
        newLevel = vehicle.Level + 1;

        titleText.text = string.Format(titleFormat, newLevel.ToString());
        // Both assets are created from the vehicle's data Id; vehicleData supplies the formula
        // ranges, and the passed vehicle supplies the current values.
        upgradeData = new Util.UpgradeDataAssetCreateRequest(vehicle.Id).CreatedAsset;
        vehicleData = new Util.VehicleDataAssetCreateRequest(vehicle.Id).CreatedAsset;

        timeText.text = GameMain.Instance.Player.PlayerUpgrade.PreviewUpgradeTimeString(id, newLevel);
        ClearRequirementRoot();
        SetupUpgradeRequirement(newLevel);

        // Speed and max speed use their own MaxLevel, while durability uses the vehicle's
        // MaxLevel.
        float newSpeed = Formula.Calculation(vehicleData.Speed.FormulaId, newLevel, vehicleData.Speed.MaxLevel, vehicleData.Speed.Max, vehicleData.Speed.Min);
        float newMaxSpeed = Formula.Calculation(vehicleData.MaxSpeed.FormulaId, newLevel, vehicleData.MaxSpeed.MaxLevel, vehicleData.MaxSpeed.Max, vehicleData.MaxSpeed.Min);
        int durability = (int)Formula.Calculation(vehicleData.MaxArmor.FormulaId, newLevel, vehicleData.MaxLevel, vehicleData.MaxArmor.Max, vehicleData.MaxArmor.Min);
        // index counts the rows shown so far, which keeps the shown stats contiguous at the top of
        // the pool.
        int index = 0;
        // The durability gain is an integer difference: a next value of 840 against a current 800
        // gives +40.
        float value = (int)(durability - vehicle.MaxArmor.Value);
        // A stat is listed only when it grows; a zero or negative change is left out.
        if (value > 0)
        {
            CreatePropertyInfo(index, "DURABILITY", value, durability);
            index++;
        }

        value = newSpeed - vehicle.Speed.Value;
        if (value > 0)
        {
            // The gain is rounded to one decimal place (0.2499 shows as +0.2), while the result is
            // passed unrounded.
            CreatePropertyInfo(index, "SPEED", (float)System.Math.Round(value, 1), newSpeed);
            index++;
        }
        value = newMaxSpeed - vehicle.MaxSpeed.Value;
        if (value > 0)
        {
            CreatePropertyInfo(index, "MAX SPEED", (float)System.Math.Round(value, 1), newMaxSpeed);
            index++;
        }
    }

    /// <summary>
    /// Reuses the row at index or instantiates one; index only grows by one per call, so a single
    /// new row is always enough.
    /// </summary>
    private void CreatePropertyInfo(int index, string title, float addition, float result)
    {
        if (index >= upgradeInfoList.Count)
        {
            GameObject subObj = GameObject.Instantiate(upgradePrefab, upgradeRoot);
            subObj.transform.localScale = Vector3.one;
            upgradeInfoList.Add(subObj.GetComponent<UpgradePropertyInfo>());            
        }

        upgradeInfoList[index].Init(title, addition, result);
    }

    /// <summary>
    /// The player level must reach newLevel, and then the materials must suffice; each failure
    /// shows a warning and stops.
    /// </summary>
    private void UpgradeVehicle()
    {
        if (GameMain.Instance.Player.Level < newLevel)
        {
            string msg = string.Format(strLvLimitFormat, newLevel.ToString());
            UIController.Instance.FadeOutModal.ShowWarningMsg(msg);
            return;
        }

        if (!UpgradeCounter.Instance.IsEnoughMaterial(id, newLevel))
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Not Enough Materials");
            return;
        }

        if (TutorialController.Instance != null) TutorialController.Instance.CallNext(confirmBtn.gameObject);
        // The result arrives in UpgradeVehicleCB as a success flag.
        GameSparksManager.Instance.UpgradeMech(vehiclePartId, newLevel, UpgradeVehicleCB);
    }

    private void UpgradeVehicleCB(bool success)
    {
        // A failed upgrade returns without closing the view or changing the tutorial.
        if (!success)
        {
            return;
        }

        if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeVehicle))
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Tutorial:" + TutorialChapter.UpgradeVehicle.ToString() + ":4");
            GameSparksManager.Instance.TutorialProgress(null,true, TutorialChapter.UpgradeVehicle.ToString(),4);
        }

        // closing the view here would step the upgrade tutorial back, so skip that call
        if (TutorialController.Instance)
        {
            if (TutorialController.Instance.CurrentPack != null)
            {
                if (TutorialController.Instance.CurrentPack.TutorialName == TutorialChapter.UpgradeVehicle.ToString())
                {
                    callTutorialPrevious = false;
                }
            }
        }

        // Invoking the button runs the same listeners as a click, including CloseUpgradeView; the
        // flag is then set back so later manual closes step the tutorial back again.
        closeBtn.onClick.Invoke();

        if (TutorialController.Instance)
        {
            if (TutorialController.Instance.CurrentPack != null)
            {
                if (TutorialController.Instance.CurrentPack.TutorialName == TutorialChapter.UpgradeVehicle.ToString())
                {
                    callTutorialPrevious = true;
                }
            }
        }
    }

    /// <summary>
    /// Steps the tutorial back unless suppressed, then refreshes the vehicle upgrade button and
    /// disables the equipped colliders.
    /// </summary>
    private void CloseUpgradeView()
    {
        if (TutorialController.Instance && callTutorialPrevious)
        {
            TutorialController.Instance.CallPrevious();
        }
        UIController.Instance.HangarScreen.BottomBarController.CheckVehicleUpgradeBtn();
        UIController.Instance.HangarScreen.PartsLayoutManager.EnableEquippedCollider(false);
    }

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

    private void SetupUpgradeRequirement(int level)
    {
        // Works like the parts view: the target-level lookup, a pivot based on the row count,
        // lazily pooled rows, and IDs below 1000 treated as currencies with the rest as items.
        var requirements = upgradeData.UpgradeRequirement[level].Requirement;

        if (requirements == null || requirements.Length == 0)
        {
            return;
        }

        int count = requirements.Length;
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
            if (i >= requirementList.Count)
            {
                GameObject subObj = GameObject.Instantiate(resourcePrefab, requirementRoot);
                subObj.transform.localScale = Vector3.one;
                requirementList.Add(subObj.GetComponent<UpgradeRequirement>());
            }

            bool isEnough = false;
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
    /// After a successful purchase, the rows are rebuilt for the stored newLevel with fresh enough
    /// colours.
    /// </summary>
    private void PurchasedCallback(bool success)
    {
        if (!success)
        {
            return;
        }

        ClearRequirementRoot();
        SetupUpgradeRequirement(newLevel);
    }
}
