/*
 * Labels a lobby vehicle with its name, level and power. SetupButtonInfo sets the Target and
 * CanvasRect of the ConvertToScreenUI base and passes the vehicle part id and battle index to the
 * attached edit menu. A click hands that edit menu to the lobby manager's SelectMech.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectVehicleButton : ConvertToScreenUI
{
    [SerializeField]
    private LobbyVehicleEditMenu editMenu;
    [SerializeField]
    private Button button;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text powerText;
    [SerializeField]
    private Text levelText;

    public int vehiclePartId { get; private set; }

    private string powerFormat = "POWER {0}";

    public void SetupButtonInfo(Transform target, RectTransform canvasRect, string mechName, int level, int power, int vehiclePartId, int battleIndex)
    {
        // Removing the listener before adding it keeps repeated setup calls from stacking
        // duplicate click listeners.
        button.onClick.RemoveListener(ClickButton);

        Target = target;
        this.vehiclePartId = vehiclePartId;
        UpdateInfo(mechName, level, power);
        CanvasRect = canvasRect;
        editMenu.SetupMenu(this.vehiclePartId, battleIndex);

        button.onClick.AddListener(ClickButton);
    }

    public void UpdateInfo(string mechName, int level, int power)
    {
        nameText.text = mechName;
        levelText.text = level.ToString();
        powerText.text = string.Format(powerFormat, power.ToString());
    }

    public Button GetMenuButton()
    {
        return button;
    }

    public Button GetEquipBtn()
    {
        return editMenu.GetEquipBtn();
    }

    /// <summary>
    /// The tutorial step is advanced before the lobby manager receives the edit menu.
    /// </summary>
    void ClickButton()
    {
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.CallNext(button.gameObject);
        }

        UIController.Instance.LobbyManager.SelectMech(editMenu);
    }
}
