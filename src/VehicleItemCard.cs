/*
 * Defines the shop entry data and a card that shows either a shop vehicle or a stored player mech.
 * A shop card loads the vehicle asset, builds a preview PlayerMech from the entry's parts, may
 * lock itself by player level, and shows or hides a promo countdown. A storage card shows the
 * owned mech's name, level and icon. Both paths call SetupState, which resets the click handler so
 * that a click forwards the card to the storage list and the tutorial.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One shop entry: MechId loads the vehicle, MechSetId picks the icon, UnlockLv gates purchase, and
/// Parts are equipped onto the preview mech.
/// </summary>
public class VehicleShopData
{
	public int UnlockLv;
	public int MechSetId;
	public int MechId;
	public float PromoPrice;
	public long PromoTimeLeft;
	public string PromoTitle;
	public CraftRequirementItem[] Requirement;
	public VehicleEquipped[] Parts;
}

/// <summary>
/// A part id and the side and grid axis it is equipped to.
/// </summary>
public class VehicleEquipped
{
	public int PartId;
	public Mech.Data.EquipSide GridSide;
	public Mech.Data.GridAxis GridAxis;
}

public class VehicleItemCard : MonoBehaviour
{
	[SerializeField] private VehiclePromo promo;
	[SerializeField] private Image icon;
	[SerializeField] private Text vehicleNameText;
	[SerializeField] private Text levelText;
	[SerializeField] private Text unlockText;

	[SerializeField] private GameObject levelObject;
	[SerializeField] private GameObject lockObject;
	[SerializeField] private GameObject selectionObj;

	public Mech.Data.PlayerMech PlayerMech { get; private set; }
	private VehicleShopData shopData;
	public VehicleShopData VehicleShopData { get; private set; }
	/// <summary>
	/// The player level needed to buy; CanPurchase compares the player's level against it.
	/// </summary>
	public int LevelLimit { get; private set; }

	private UnityEngine.UI.Button button;
	
	private string unlockFormat = "UNLOCK AT LEVEL {0}";

	public void InitShopItemCard(VehicleShopData data)
	{
		SelectItem(false);
		shopData = data;
		// Must be set before SetupState, which reads LevelLimit to decide the lock.
		LevelLimit = data.UnlockLv;
		VehicleShopData = data;
		SetupState(true);

		Mech.Data.MechVehicle vehicle = new Util.VehicleDataAssetCreateRequest(data.MechId, false).CreatedAsset;
		SetupPlayerMech(data, vehicle);

		vehicleNameText.text = vehicle.Name;
		icon.sprite = UIController.Instance.GetStorageIcon(data.MechSetId);

		// No promo when the time left is zero or less; the promo object is closed here so a promo
		// from an earlier use of this card does not stay visible.
		if (data.PromoTimeLeft <= 0)
		{
			promo.ClosePromo();
			return;
		}

		promo.Init(data.PromoTitle, data.PromoTimeLeft);
	}

	public void InitStorageItemCard(Mech.Data.PlayerMech playerMech)
	{
		SelectItem(false);
		SetupState(false);

		// A storage card has no shop entry, so a null VehicleShopData marks it as one.
		VehicleShopData = null;
		PlayerMech = playerMech;
		// Overwrites any unlock level left over from an earlier shop use; SetupState(false) never
		// locks anyway.
		LevelLimit = 1;

		Mech.Data.MechVehicle vehicle = new Util.VehicleDataAssetCreateRequest(playerMech.Vehicle.Id, false).CreatedAsset;
		vehicleNameText.text = vehicle.Name;
		levelText.text = playerMech.Vehicle.Level.ToString();
		icon.sprite = UIController.Instance.GetStorageIcon(playerMech.Vehicle.Id);
	}

	public void SelectItem(bool isSelect)
    {
		selectionObj.gameObject.SetActive(isSelect);
    }

	public Button GetButton()
	{
		// The Button is looked up once and cached; SetupState shares the same cache.
		if (button == null)
		{
			button = gameObject.GetComponent<Button>();
		}
		return button;
	}

	private void SetupPlayerMech(VehicleShopData data, Mech.Data.MechVehicle vehicle)
	{
		PlayerMech = new Mech.Data.PlayerMech();
		PlayerMech.Vehicle = vehicle;

		// Each part loads a new attachment asset, is stamped with its side and grid axis, and is
		// appended to that side's list. For example, two parts on the same side end up in one list
		// in input order.
		for (int i = 0; i < data.Parts.Length; i++)
		{
			Mech.Data.EquipSide side = data.Parts[i].GridSide;
			Mech.Data.GridAxis axis = data.Parts[i].GridAxis;

			Mech.Data.EquippableAttachment attachment = new Util.EquippableAttachmentDataAssetCreateRequest(data.Parts[i].PartId, false).CreatedAsset;
			attachment.EquippedSide = side;
			attachment.EquippedGrid = axis;
			
			if(!PlayerMech.EquippedAttachments.ContainsKey(side))
            {
				PlayerMech.EquippedAttachments[side] = new List<Mech.Data.EquippableAttachment>();
			}

			PlayerMech.EquippedAttachments[side].Add(attachment);
		}
	}

	private void SetupState(bool isShop)
	{
		if (button == null)
		{
			button = gameObject.GetComponent<Button>();
		}
		// Clearing first keeps a reused card from piling up one extra click handler per Init.
		button.onClick.RemoveAllListeners();

		if(!isShop)
        {
			promo.ClosePromo();
		}

		// Only shop cards lock; for example, player level 4 with an unlock level of 5 shows
		// "UNLOCK AT LEVEL 5".
		bool lockOn = isShop && GameMain.Instance.Player.Level < LevelLimit;
		lockObject.SetActive(lockOn);

		if(lockOn)
        {
			unlockText.text = string.Format(unlockFormat, LevelLimit);
		}

		// The level label is shown only on storage cards.
		levelObject.SetActive(!isShop);
		button.onClick.AddListener(() => OnClickItemCard());
		gameObject.SetActive(true);
	}

	public bool CanPurchase()
    {
		return GameMain.Instance.Player.Level >= LevelLimit;
    }

	private void OnClickItemCard()
    {
		UIController.Instance.VehicleStorage.StorageList.SelectItemCard(this);
		if (TutorialController.Instance != null) TutorialController.Instance.CallNextByExtraCondition(gameObject, new SelectVehicleExtraProcess(1));
	}
}
