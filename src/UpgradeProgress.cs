/*
 * Shows one upgrade slot in one of two modes: a running upgrade or a recommended upgrade. Each
 * setter closes the other sub-view, then resolves the part's name and icon from its DataId. It
 * then passes the name to the active sub-view and shows itself.
 */
using Mech.Data;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeProgress : MonoBehaviour
{
    [SerializeField]
    private PartUpgrading partUpgrading;
    [SerializeField]
    private RecommendUpgrade recommendUpgrade;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Image vehicleIcon;

    private string partName;


    public void SetUpgrading(UpgradeSlotInfo upgradeInfo)
    {
        recommendUpgrade.Close();
        InitPart(upgradeInfo.DataId);
        partUpgrading.SetUpgrading(upgradeInfo, partName);
        gameObject.SetActive(true);
    }

    public void SetRecommend(RecommendUpgradePart recommend)
    {
        partUpgrading.Close();
        InitPart(recommend.DataId);
        recommendUpgrade.SetRecommend(recommend, partName);
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public Button GetSpeedupBtn()
    {
        return partUpgrading.GetSpeedUpBtn();
    }

    /// <summary>
    /// DataIds above 10000 are attachments shown with the equipment icon, and those below 10000 are
    /// vehicles shown with the storage icon. Exactly 10000 hides both icons and takes the vehicle
    /// branch.
    /// </summary>
    private void InitPart(int dataId)
    {
        partName = string.Empty;

        icon.gameObject.SetActive(dataId > 10000);
        vehicleIcon.gameObject.SetActive(dataId < 10000);

        if (dataId > 10000)
        {
            EquippableAttachment data = new Util.EquippableAttachmentDataAssetCreateRequest(dataId).CreatedAsset;
            
            // An unknown attachment Id leaves partName empty and shows the sprite looked up for an
            // empty model name.
            if (data == null)
            {
                Debug.LogWarning("Invalid Id: " + dataId);
                icon.sprite = UIController.Instance.GetEquipmentSprite(string.Empty);
                return;
            }

            icon.sprite = UIController.Instance.GetEquipmentSprite(data.Model);
            partName = data.Name;
        }
        else
        {
            MechVehicle data = new Util.VehicleDataAssetCreateRequest(dataId).CreatedAsset;
            partName = data.Name;
            vehicleIcon.sprite = UIController.Instance.GetStorageIcon(dataId);
        }
    }
}
