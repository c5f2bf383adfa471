/*
 * Toggles a vehicle's detail between its stat page and its skill page with one button whose label
 * names the page it switches to. Init always starts on stats; each switch hides the other page and
 * initialises the page being shown.
 */
using Mech.Data;
using UnityEngine;
using UnityEngine.UI;

public class VehicleDetailPanel : MonoBehaviour
{
    [SerializeField]
    private VehicleDetailStatPage statPage;
    [SerializeField]
    private VehicleDetailSkillPage skillPage;
    [SerializeField]
    private Button closeBtn;
    [SerializeField]
    private Button statBtn;
    [SerializeField]
    private Text statBtnText;
    
    private PlayerMech playerMech;
    /// <summary>
    /// True while the stat page is shown; ChangeStat flips it before choosing the page.
    /// </summary>
    private bool isDetail;

    void Start()
    {
        closeBtn.onClick.AddListener(ClickClose);
        statBtn.onClick.AddListener(ChangeStat);
    }

    void OnDisable()
    {
        statPage.Clear();
    }

    public void Init(PlayerMech vehicle)
    {
        this.playerMech = vehicle;
        isDetail = true;
        ShowStat();
    }

    private void ShowStat()
    {
        statBtnText.text = "SKILL";
        skillPage.gameObject.SetActive(false);
        statPage.Init(playerMech);
    }

    private void ShowSkill()
    {
        statBtnText.text = "STATS";
        statPage.gameObject.SetActive(false);
        // The skill page gets the vehicle's skill settings and skips rebuilding its rows when it
        // receives the same settings object as last time.
        skillPage.Init(playerMech.Vehicle.VehicleSkill);
    }

    private void ChangeStat()
    {
        isDetail = !isDetail;
        if (isDetail)
        {
            ShowStat();
        }
        else
        {
            ShowSkill();
        }
    }

    private void ClickClose()
    {
        UIController.Instance.HangarScreen.BottomBarController.SwitchDetailPanel();
    }
}
