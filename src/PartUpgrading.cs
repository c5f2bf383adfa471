/*
 * Shows one part upgrade that is in progress: name, next level, remaining time, a progress bar and
 * the gem cost to finish at once. SetUpgrading loads the upgrade data for the part, uses the next
 * level's cooldown as the bar maximum and starts the per-frame counter. Update then reads the
 * remaining time and speed-up cost from UpgradeCounter by player part id. Upgrade success events,
 * subscribed only while enabled, stop the counter when they carry this part's id, and the speed-up
 * button sends a finish request after a gem check.
 */
using Mech.Data;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Util;

public class PartUpgrading : MonoBehaviour
{
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text nextLvText;
    [SerializeField]
    private Text speedupCostText;
    [SerializeField]
    private Progressbar progressBar;
    [SerializeField]
    private Button speedupBtn;

    private string strZero = "0";

    private UpgradePartData upgradeData;

    /// <summary>
    /// -1 means no upgrade is loaded; SetUpgradeTime replaces it with the next level's cooldown in
    /// seconds.
    /// </summary>
    private int totalUpgradeTime = -1;
    /// <summary>
    /// Gates Update; it becomes true only after SetUpgradeTime finds upgrade data and goes false
    /// again on reset or on a matching success event.
    /// </summary>
    private bool startCounter;

    private string strTime;
    private int speedUpCost;

    private int id;
    private int playerPartId;

    void Start()
    {
        speedupBtn.onClick.AddListener(OnSpeedUpClick);
    }

    void OnEnable()
    {
        GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess += AttachmentSuccess;
        GameMain.Instance.Player.PlayerUpgrade.OnUpgradeVehicleSeccess += VehicleSuccess;
    }

    void OnDisable()
    {
        GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess -= AttachmentSuccess;
        GameMain.Instance.Player.PlayerUpgrade.OnUpgradeVehicleSeccess -= VehicleSuccess;
    }

    public void SetUpgrading(UpgradeSlotInfo upgradeInfo, string name)
    {
        id = upgradeInfo.DataId;
        playerPartId = upgradeInfo.PlayerPartId;

        nameText.text = name;
        nextLvText.text = upgradeInfo.NextLevel.ToString();

        // Reset before loading, so a failed data lookup leaves Update idle instead of showing the
        // previous part's numbers.
        totalUpgradeTime = -1;
        startCounter = false;

        SetUpgradeTime(upgradeInfo.NextLevel);

        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public Button GetSpeedUpBtn()
    {
        return speedupBtn;
    }

    void Update()
    {
        if (!startCounter)  return;

        long remainTime = (long)UpgradeCounter.Instance.GetRemainTime(playerPartId);
        // Elapsed seconds are the total minus the remaining time, and the bar shows that plus one:
        // a total of 600 with 450 remaining gives 151 on a bar whose max is 600.
        int remainSecond = (int)(totalUpgradeTime - remainTime);

        progressBar.Value = remainSecond + 1;
        strTime = UpgradeCounter.Instance.GetUpgradeRemainTimeString(playerPartId);

        speedUpCost = UpgradeCounter.Instance.GetSpeedUpUpgradeCost(playerPartId);
        // A cost of zero or more is shown as a number, and a negative cost shows FREE.
        if (speedUpCost >= 0)
        {
            speedupCostText.text = speedUpCost.ToString();
            speedupCostText.text = (speedUpCost > 0) ? speedUpCost.ToString() : strZero;
        }
        else
        {
            speedupCostText.text = "FREE";
        }

        timeText.text = strTime;

        // When no time remains, the bar is set to exactly the total, replacing the value computed
        // above.
        if (remainTime <= 0)
        {
            progressBar.Value = totalUpgradeTime;
        }
    }

    /// <summary>
    /// UpgradeRequirement is indexed by the new level, and that entry's Second is used both as the
    /// total time and as the bar maximum.
    /// </summary>
    void SetUpgradeTime(int newLevel)
    {
        upgradeData = (new UpgradeDataAssetCreateRequest(id, false)).CreatedAsset;
        if (upgradeData != null)
        {
            int upgradeCooldownSeconds = upgradeData.UpgradeRequirement[newLevel].Second;

            totalUpgradeTime = upgradeCooldownSeconds;
            progressBar.Max = upgradeCooldownSeconds;

            startCounter = true;
        }
        else
        {
            Debug.LogWarning("Invalid Attachment Id: " + id);
        }
    }

    /// <summary>
    /// An upgrade success stops this counter only when it carries this widget's part id.
    /// </summary>
    void AttachmentSuccess(int playerPartId)
    {
        if (playerPartId != this.playerPartId) return;
        totalUpgradeTime = -1;
        startCounter = false;
    }

    /// <summary>
    /// Same handling as AttachmentSuccess, for the vehicle upgrade event.
    /// </summary>
    void VehicleSuccess(int playerPartId)
    {
        if (playerPartId != this.playerPartId) return;
        totalUpgradeTime = -1;
        startCounter = false;
    }

    /// <summary>
    /// Gems are checked against the cost last read in Update; with too few, a warning shows and the
    /// gem shop opens. Otherwise data ids below 10000 go to MechWorkDone and all others go to
    /// UpgradeWeaponWorkDone.
    /// </summary>
    void OnSpeedUpClick()
    {
        if (!GameMain.Instance.Player.IsEnoughCurrency(IxsaNia.CurrencyType.Gems, speedUpCost))
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Not Enough Gems");
            UIController.Instance.ShopView.OpenShopView(ShopView.ShopType.Gems);
            return;
        }

        if (id < 10000)
        {
            GameSparksManager.Instance.MechWorkDone(playerPartId, true);
        }
        else
        {
            GameSparksManager.Instance.UpgradeWeaponWorkDone(playerPartId, true);
        }
    }
}
