/*
 * Shows a material item's name, a generated description and its amount. While the panel is
 * enabled, the hangar upgrade button is turned off. Close cancels the inventory part card,
 * rechecks the vehicle upgrade button and switches the 3D root back to Hangar.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaterialDetailPanel : MonoBehaviour
{
    [SerializeField]
    private Button closeBtn;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text detail;
    [SerializeField]
    private ItemDetailStat amount;

    private string detailFormat = "This is a {0}";

    // Use this for initialization
    void Start ()
    {
        closeBtn.onClick.AddListener(ClickCloseBtn);
    }

    private void OnEnable()
    {
        // Runs on each enable, so the upgrade button is turned off every time the panel reappears.
        UIController.Instance.HangarScreen.BottomBarController.EnableUpgradeButton(false);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="item"></param>
    public void Init(Item item)
    {
        nameText.text = item.Name;
        // For example, an item named Ore produces "This is a Ore".
        detail.text = string.Format(detailFormat, item.Name);
        amount.SetIntStat("AMOUNT", item.Amount, 0);
    }

    /// <summary>
    /// 按下Close按鈕
    /// </summary>
    private void ClickCloseBtn()
    {
        UIController.Instance.HangarScreen.InventoryManager.CancelPartCard();
        UIController.Instance.HangarScreen.BottomBarController.CheckVehicleUpgradeBtn();
        
        UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.Hangar);
    }
}
