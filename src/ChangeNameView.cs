using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rename dialog of the player's own profile. It is open while its object is active. A name that is
/// empty or only spaces is refused without asking the server; the dialog closes once the server
/// accepts the new name, and stays open after an error so the player can try again.
/// </summary>
public class ChangeNameView : MonoBehaviour
{
    [SerializeField]
    private InputField nameInput;
    [SerializeField]
    private Button confirmBtn;
    [SerializeField]
    private Button cancelBtn;

    /// <summary>
    /// Called with the new name once the server has accepted it.
    /// </summary>
    public Action<string> OnChangedName;

    private string strEmptyName = "Name cannot be empty";
    private string newName;

    private void Start()
    {
        confirmBtn.onClick.AddListener(ClickConfirm);
        cancelBtn.onClick.AddListener(ClickCancel);
    }

    /// <summary>
    /// Opens the dialog with the current name filled in.
    /// </summary>
    public void Init()
    {
        nameInput.text = GameMain.Instance.Player.PlayerName;
        gameObject.SetActive(true);
    }

    public void ClickCancel()
    {
        gameObject.SetActive(false);
    }

    private void ClickConfirm()
    {
        newName = nameInput.text == null ? string.Empty : nameInput.text.Trim();

        if (string.IsNullOrEmpty(newName))
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg(strEmptyName);
            return;
        }

        GameSparksManager.Instance.SetPlayerDisplayName(newName, ChangeNameCallback);
    }

    /// <summary>
    /// On failure GameSparksManager has already shown the server's error.
    /// </summary>
    private void ChangeNameCallback(bool success)
    {
        if (!success)
        {
            return;
        }

        if (OnChangedName != null)
        {
            OnChangedName(newName);
        }

        ClickCancel();
    }
}
