/*
 * Shows one recommended part upgrade and opens the upgrade modal for it when its button is
 * pressed. SetRecommend stores the data id, player part id and next level that the button passes
 * on.
 */
using Mech.Data;
using UnityEngine;
using UnityEngine.UI;

public class RecommendUpgrade : MonoBehaviour
{
    [SerializeField]
    private Button upgradeBtn;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text nextLevel;

    private int id;
    private int playerPartId;
    private int nextLv;

    void Start()
    {
        upgradeBtn.onClick.AddListener(UpgradePart);
    }

    public void SetRecommend(RecommendUpgradePart recommend, string name)
    {
        id = recommend.DataId;
        playerPartId = recommend.PlayerPartId;
        nextLv = recommend.NextLevel;

        nameText.text = name;
        nextLevel.text = recommend.NextLevel.ToString();

        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Data ids below 10000 open the modal through its vehicle setup, and all other ids through its
    /// item setup.
    /// </summary>
    void UpgradePart()
    {
        if (id < 10000)
        {
            UIController.Instance.ItemUpgradeModal.SetVehicleUpgradeInfo(id, playerPartId, nextLv);
        }
        else
        {
            UIController.Instance.ItemUpgradeModal.SetItemUpgradeInfo(id, playerPartId, nextLv);
        }
    }
}
