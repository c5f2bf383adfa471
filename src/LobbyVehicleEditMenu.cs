/*
 * Drives a collapsible lobby menu that holds an equip button and a change button for one vehicle
 * slot. SetupMenu stores the vehicle id and battle index and caches the RectTransform and the
 * change button's SwitchColor, so it has to run before SwitchMenu or any click. SwitchMenu
 * activates the object and sets the change button's color from the current matchmaking status. It
 * then either snaps the height or animates it in a coroutine, and both click handlers ignore input
 * while that coroutine handle is set. The change button's color also follows matchmaking state
 * changes through an event subscription that lasts from Start to OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LobbyVehicleEditMenu : MonoBehaviour
{
    [SerializeField]
    private Button equipButton;
    [SerializeField]
    private Button changeButton;
    [SerializeField]
    private float maxHeight;

    [SerializeField]
    private float duration = 1;

    /// <summary>
    /// Cached in SetupMenu from the change button, so SetupMenu has to run before CheckChangeBtn is
    /// first reached through SwitchMenu or the matchmaking event.
    /// </summary>
    private SwitchColor changeBtnColor;

    private RectTransform rectTransform;
    /// <summary>
    /// Handle of the running height animation; while it is non-null both click handlers return at
    /// once.
    /// </summary>
    private Coroutine coroutine;
    /// <summary>
    /// Reused size buffer written to sizeDelta; only the height changes, and the width is copied
    /// from the current rect every time.
    /// </summary>
    private Vector2 size;

    private int vehicleId;
    private int battleIndex;

    void Start()
    {
        equipButton.onClick.AddListener(OnClickEquipBtn);
        changeButton.onClick.AddListener(OnClickChangeButton);
        // The equip button gets a tutorial event component only while the UpgradeVehicle chapter
        // is still pending for the player.
        if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeVehicle))
        {
            equipButton.gameObject.AddComponent<TutorialSendEvent>().Init(TutorialChapter.UpgradeVehicle, "EquipBtn");
        }

        // Paired with OnDestroy rather than OnDisable, so the handler keeps running while the menu
        // is hidden.
        DraraVan.MatchmakingControl.Instance.OnStateChanged += CheckChangeBtn;
    }

    private void OnDestroy()
    {
        DraraVan.MatchmakingControl.Instance.OnStateChanged -= CheckChangeBtn;
    }

    /// <summary>
    /// Stops an animation cut short by deactivation, and the height stays wherever that animation
    /// left it.
    /// </summary>
    void OnDisable()
    {
        if (coroutine != null)
            StopCoroutine(coroutine);
    }

    public void SetupMenu(int vehicleId, int battleIndex)
    {
        this.vehicleId = vehicleId;
        this.battleIndex = battleIndex;

        if (rectTransform == null)
            rectTransform = GetComponent<RectTransform>();
        if (changeBtnColor == null)
            changeBtnColor = changeButton.GetComponent<SwitchColor>();
    }

    public void SwitchMenu(bool isShow, bool immediately = false)
    {
        // Activation comes first so that StartCoroutine can run and a hide animation has something
        // to shrink; a finished hide deactivates the object again.
        gameObject.SetActive(true);

        CheckChangeBtn(DraraVan.MatchmakingControl.Instance.MatchStatus);

        // A running animation is stopped so the new one starts from the current, possibly halfway,
        // height and only one coroutine writes sizeDelta.
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }

        if(!immediately)
        {
            coroutine = StartCoroutine(PlayMaskAnimation(isShow));
        }
        else
        {
            SetRectHeight(isShow);
        }
    }

    public Button GetEquipBtn()
    {
        return equipButton;
    }

    /// <summary>
    /// Mathf.Lerp clamps t to 1, so once lerpTime reaches duration the height equals targetH
    /// exactly and the loop ends; with duration 1 at 60 fps this takes about 60 frames. Because
    /// currentH is wherever the rect stood, a reversal halfway still takes the full duration.
    /// </summary>
    IEnumerator PlayMaskAnimation(bool isShow)
    {
        float currentH = rectTransform.sizeDelta.y;
        float targetH = isShow ? maxHeight : 0;

        var height = currentH;
        var lerpTime = 0f;

        size = rectTransform.sizeDelta;
        while (height != targetH)
        {
            lerpTime += Time.deltaTime;
            height = Mathf.Lerp(currentH, targetH, lerpTime / duration);
            size.Set(rectTransform.sizeDelta.x, height);
            rectTransform.sizeDelta = size;
            yield return null;
        }
        coroutine = null;

        if (!isShow)
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Used when SwitchMenu is called with immediately set; unlike the animation, hiding here only
    /// sets the height to 0 and leaves the object active.
    /// </summary>
    void SetRectHeight(bool isShow)
    {
        float height = isShow ? maxHeight : 0;
        size.Set(rectTransform.sizeDelta.x, height);
        rectTransform.sizeDelta = size;
    }

    /// <summary>
    /// Idle turns the change button's color on and any other status turns it off;
    /// OnClickChangeButton checks the status again itself.
    /// </summary>
    void CheckChangeBtn(DraraVan.MatchmakingStatus status)
    {
        if(status == DraraVan.MatchmakingStatus.Idle)
        {
            changeBtnColor.SwitchOn();
        }
        else
        {
            changeBtnColor.SwitchOff();
        }
    }

    /// <summary>
    /// A click during an animation is ignored; otherwise the vehicle id stored by SetupMenu goes to
    /// UIController before the hangar screen is opened.
    /// </summary>
    void OnClickEquipBtn()
    {
        if (coroutine != null) return;

        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.CallNext(equipButton.gameObject);
        }

        UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.None);
        UIController.Instance.VehicleId = vehicleId;
        UIController.Instance.OpenScreen(UIController.Instance.HangarScreen);

    }

    void OnClickChangeButton()
    {
        if (coroutine != null) return;

        //cant change while waiting for the battle
        if (DraraVan.MatchmakingControl.Instance.MatchStatus != DraraVan.MatchmakingStatus.Idle)
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Unable to change vehicle while waiting for the battle");
            return;
        }

        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.CallNext(changeButton.gameObject);
        }

        // before set current screen to vehicle menu, we'll need to mark all other screen as hidden
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst("MainButtonsTop", uGUIPanelManager.PanelState.Hide);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst("MainButtonBattle", uGUIPanelManager.PanelState.Hide);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst("LobbyPanel", uGUIPanelManager.PanelState.Hide);
        // The battle index stored by SetupMenu is passed along when the storage screen opens.
        UIController.Instance.OpenScreen(UIController.Instance.VehicleStorage, battleIndex);
    }

}
