/*
 * A modal that lists obtained items and reports whether the user confirmed or cancelled.
 * ShowMessage fills pooled SellItem rows, stores the two callbacks and shows the panel by its
 * GameObject name. Either button hides every row and then invokes its own callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResourceModalView : MonoBehaviour
{
    private System.Action onConfirmCB;
    private System.Action onCloseCB;

    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private Transform root;
    [SerializeField]
    private Button confirmBtn;
    [SerializeField]
    private Button cancelBtn;

    List<SellItem> sellItemList;

    private void Start()
    {
        confirmBtn.onClick.AddListener(ClickConfirm);
        cancelBtn.onClick.AddListener(ClickCancel);
    }


    public void ShowMessage(ObtainItem[] items, System.Action confirm, System.Action cancel = null)
    {
        if (sellItemList == null)
            sellItemList = new List<SellItem>();

        for (int i = 0; i < items.Length; ++i)
        {
            // Rows are created only when this call needs more than earlier calls made. Existing
            // rows are reused in order, and rows past items.Length are not touched here.
            if (i >= sellItemList.Count)
            {
                GameObject obj = Instantiate(itemPrefab, root);
                obj.transform.localScale = Vector3.one;
                sellItemList.Add(obj.GetComponent<SellItem>());
            }
            sellItemList[i].Init(items[i].ID, items[i].Amount);
        }

        onConfirmCB = confirm;
        // cancel may be null, in which case cancelling runs no callback.
        onCloseCB = cancel;

        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name,uGUIPanelManager.PanelState.Show, true, true);
    }

    private void ClearItems()
    {
        if (sellItemList == null)
            return;
        for (int i = 0; i < sellItemList.Count; ++i)
        {
            sellItemList[i].gameObject.SetActive(false);
        }
    }

    void ClickConfirm()
    {
        ClearItems();
        if (onConfirmCB != null)
            onConfirmCB();
    }

    void ClickCancel()
    {
        ClearItems();
        if (onCloseCB != null)
            onCloseCB();
    }
}
