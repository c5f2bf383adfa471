/*
 * Screen that opens the vehicle list and detail panels together. Open needs a battle index as its
 * first argument and passes it to the detail panel. Each panel's enter-state callback sets a flag,
 * and the list is filled only after both have fired, whichever comes first. Filling the list then
 * fires the tutorial trigger. Close hides the preview model and the camera background, then clears
 * the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class VehicleStorage : ScreenBase
{
	public enum VehicleListType
    {
		Shop,
		Storage,
    }

	public VehicleStorageList StorageList;
	[SerializeField] private VehicleStorageDetail storageDetail;

	private uGUIPanelManager.uGUIManagedPanel listUguiPanel;
	private uGUIPanelManager.uGUIManagedPanel detailUguiPanel;

	private Transform vehicleModelRoot;

	private bool isCheckedLeft;
	private bool isCheckedRight;

	private void Start()
	{
		listUguiPanel = StorageList.GetComponent<uGUIPanelManager.uGUIManagedPanel>();
		detailUguiPanel = storageDetail.GetComponent<uGUIPanelManager.uGUIManagedPanel>();

		// Listeners are added once in Start, on state index 0 of each panel.
		listUguiPanel.stateTransform[0].callAfterEnterState.AddListener(CheckLeftState);
		detailUguiPanel.stateTransform[0].callAfterEnterState.AddListener(CheckRightState);
	}

	public override void Open(params object[] objs)
	{
		// objs[0] must be a boxed int, or the cast throws.
		ShowVehicleStorage((int)objs[0]);
	}

	public override void Close()
	{
		HideVehicle();
		StorageList.Clear();
	}

	private void ShowVehicleStorage(int battleIndex)
	{
		// Resetting both flags makes each opening wait for both panels to enter again before the
		// list is filled.
		isCheckedLeft = false;
		isCheckedRight = false;

		storageDetail.SetBattleIndex(battleIndex);
		uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(listUguiPanel.name, uGUIPanelManager.PanelState.Show, true);
		uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(detailUguiPanel.name, uGUIPanelManager.PanelState.Show, true);
	}

	public override Button HelpTutorialSearch(string keyword)
	{
		// Only the exact keyword "BuySelect:10" is handled, so the parsed index is always 10. If
		// that card is missing, the tutorial closes and the code still falls through to the
		// warning and returns null.
		if (keyword == "BuySelect:10")
		{
			string value = keyword.Split(':')[1];

			int index;
			if (int.TryParse(value, out index))
			{
				VehicleItemCard item = StorageList.GetItemCard(index);
				if (item != null)
				{
					return item.GetButton();
				}
				else
				{
					TutorialController.Instance.Close();
				}
			}
		}

		Debug.LogWarning("Invalid Keyword: " + keyword);
		return null;
	}

	protected override void ScreenBackProcess()
	{
		UIController.Instance.TopBarController.ClickBackButton();
	}

	private void CheckLeftState()
	{
		isCheckedLeft = true;
		UGUICallAfterShowState();
	}

	private void CheckRightState()
	{
		isCheckedRight = true;
		UGUICallAfterShowState();
	}

	private void UGUICallAfterShowState()
	{
		// Only the second of the two enter callbacks gets past this check.
		if (isCheckedLeft && isCheckedRight)
		{
			StorageList.Init(VehicleListType.Storage, () => CheckTutorial());
		}
	}

	private void CheckTutorial()
	{
		UIController.Instance.CallTutorialTrigger(false);
	}

	private void HideVehicle()
	{
		// The preview root is found by tag and child name on first use, then cached.
		if (vehicleModelRoot == null)
		{
			vehicleModelRoot = GameObject.FindGameObjectWithTag("VehicleStoragePreview").transform.Find("MechRoot");
		}
		vehicleModelRoot.gameObject.SetActive(false);

		UICameraBgController.Instance.Close();
	}
}
