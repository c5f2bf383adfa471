/*
 * Shows the detail card for one inventory part and routes the player into selling it, upgrading it
 * or speeding up its upgrade. SetPartDetail fills a column of stat rows under statRoot. Each row
 * is instantiated the first time it is needed and reused afterwards, and rows that do not apply to
 * the current part type are hidden. The selected DraggableAttachment is kept in a field that
 * Update, CheckButtons and most button handlers read, so SetPartDetail has to run before the panel
 * becomes active. While the part is upgrading, Update drives the progress bar, the remaining-time
 * text and the speed-up cost every frame. A completion event from PlayerUpgrade rebuilds the card.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static IxsaNia.Constants;
using UIWidgets;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.UI;

public class ItemDetailPanel : MonoBehaviour
{
	[SerializeField] private UpgradePartsView upgradeView;
	[SerializeField] private SellPartsView sellView;
	[SerializeField] private ItemDetailLevelPR levelPr;
	[SerializeField] private Button openSellButton;
	[SerializeField] private Button closeSellButton;
	[SerializeField] private Button openUpgradeButton;
	[SerializeField] private Button closeButton;
	[SerializeField] private Button closeUpgradeButton;
	[SerializeField] private Button speedUpButton;
	[SerializeField] private Text lvText;
	[SerializeField] private Text nameText;
	[SerializeField] private Text speedupCostText;
	[SerializeField] private Text upgradeRemainTimeText;
	[SerializeField] private ScrollRect scrollRect;
	[SerializeField] private Transform statRoot;
	[SerializeField] private GameObject maxLevel;
	[SerializeField] private GameObject basicStatPrefab;
	[SerializeField] private GameObject basicDoubleStatPrefab;
	[SerializeField] private GameObject descStatPrefab;
	[SerializeField] private GameObject enhanceStatPrefab;
	[SerializeField] private Progressbar progressbar;
	
	/// <summary>
	/// Pool of enhancement rows, matched to enhancerList entries by position in SetupEnhanceStat;
	/// it only grows, and SetPartDetail hides every row before each refill.
	/// </summary>
	private List<ItemDetailEnhanceStat> enhanceStatList = new List<ItemDetailEnhanceStat>();
	/// <summary>
	/// Enhancements of the current part keyed by the title shown on their row; cleared and rebuilt
	/// on each SetPartDetail for an enhancer or vehicle part.
	/// </summary>
	private Dictionary<string, Mech.Data.EnhanceAttribute> enhancerList = new Dictionary<string, Mech.Data.EnhanceAttribute>();
	/// <summary>
	/// Part card currently shown; Update, CheckButtons and most button handlers read its Part, so
	/// SetPartDetail must set it first.
	/// </summary>
	private DraggableAttachment attachment;
	private StringBuilder upgradeRemainTimeStringBuilder = new StringBuilder();
	private Mech.Data.UpgradePartData upgradeData;
	private Mech.Data.PlayerMech mech;
	private Mech.Data.WeaponAttachment weapon;
	/// <summary>
	/// Output slot of CreateStatObject: each caller reads the component from it right after the
	/// call, before another row is created.
	/// </summary>
	private GameObject prefabObject;
	private ItemDetailStat levelStat;
	private ItemDetailStat armorStat;
	private ItemDetailStat explosionDamageStat;
	private ItemDetailStat attackStat;
	private ItemDetailDoubleStat reload_fireRateStat;
	private ItemDetailDoubleStat ammo_rangeStat;
	private ItemDetailDesc description;

	/// <summary>
	/// rightNamePos leaves room for the level badge that only weapons show; leftNamePos is used
	/// when the badge is hidden.
	/// </summary>
	private Vector3 rightNamePos = new Vector3(110, 0, 0);
	private Vector3 leftNamePos = new Vector3(25, 0, 0);

	private List<Mech.Data.AttachmentEnhancer>[,] attachmentEnhancerList;
	private SwitchColor switchUpgradeBtnColor;
	private string strUpgradeRemainFormat = "{0} UNTIL COMPLETE...";
	/// <summary>
	/// Total seconds of the running upgrade; -1 means not loaded yet, which makes Update call
	/// SetUpgradeTime, and UpgradeCompletedEvent resets it to -1 for the next upgrade.
	/// </summary>
	private int totalUpgradeTime = -1;
	private string strTime;
	/// <summary>
	/// Latest speed-up price, written by Update each frame while upgrading; SpeedUpUpgrade compares
	/// the player's gems against it.
	/// </summary>
	private int speedUpCost;
	/// <summary>
	/// When false, CloseUpgradeView skips TutorialController.CallPrevious; OnUpgradeStart clears it
	/// only around its own programmatic close of the upgrade view.
	/// </summary>
	private bool callTutorialPrevious = true;

	/// <summary>
	/// Listeners on buttons, child views and PlayerUpgrade are added once here, and the event ones
	/// are removed in OnDestroy, so they persist while the panel is hidden and shown again.
	/// </summary>
	private void Start()
	{
		closeButton.onClick.AddListener(CloseDetailPnale);
		openSellButton.onClick.AddListener(OpenSellView);
		closeSellButton.onClick.AddListener(InitDetailButton);
		openUpgradeButton.onClick.AddListener(OpenUpgradeView);
		closeUpgradeButton.onClick.AddListener(CloseUpgradeView);
		speedUpButton.onClick.AddListener(SpeedUpUpgrade);

		sellView.SellSuccessEvent += OnSellSuccess;
		upgradeView.UpgradeStartEvent += OnUpgradeStart;
		GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess += UpgradeCompletedEvent;
	}

	/// <summary>
	/// Runs on every activation: the purchase handler is attached only while the panel is enabled,
	/// and the hangar's upgrade button is turned off while the card is open.
	/// </summary>
	private void OnEnable()
	{
		IAPController.Instance.PurchaseSeccessEvent += PurchasedCallback;

		UIController.Instance.HangarScreen.BottomBarController.EnableUpgradeButton(false);
	}

	/// <summary>
	/// Guarded against a null IAPController.Instance, so unsubscribing is skipped when no
	/// controller exists at disable time.
	/// </summary>
	private void OnDisable()
	{
		if (IAPController.Instance != null)
		{
			IAPController.Instance.PurchaseSeccessEvent -= PurchasedCallback;
		}
	}

	private void OnDestroy()
	{
		sellView.SellSuccessEvent -= OnSellSuccess;
		upgradeView.UpgradeStartEvent -= OnUpgradeStart;
		GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess -= UpgradeCompletedEvent;
	}

	/// <summary>
	/// Rebuilds the whole card for a part and is also called again by UpgradeCompletedEvent to
	/// refresh it. Rarity, armor and description rows apply to every part, while weapon rows and
	/// enhancement rows are shown or hidden by part type. Rows, once created, are kept and
	/// overwritten on later calls.
	/// </summary>
	public void SetPartDetail(DraggableAttachment draggable)
	{
		attachment = draggable;

		// Buttons are set before any row is built, so sell, upgrade and speed-up match the part's
		// grid and upgrade state.
		CheckButtons();

		if(closeButton.gameObject.activeInHierarchy == false)  
			closeButton.gameObject.SetActive(true);
		
		nameText.text = draggable.Part.Name;

		// Rows created on first use are appended at the end of statRoot, so the first call lays
		// them out as rarity, armor, description; later rows are inserted before the description.
		if (levelStat == null)
		{
			CreateStatObject(basicStatPrefab);
			levelStat = prefabObject.GetComponent<ItemDetailStat>();
		}

		if (armorStat == null)
		{
			CreateStatObject(basicStatPrefab);
			armorStat = prefabObject.GetComponent<ItemDetailStat>();
		}

		if (description == null)
		{
			CreateStatObject(descStatPrefab);
			description = prefabObject.GetComponent<ItemDetailDesc>();
		}
		
		// A part whose grid equals UnequipAxis on both axes runs the enhancement calculation with
		// null and a default GridAxis before its EnhancedProperty is read below.
		if (draggable.Part.EquippedGrid.X == Attachment.UnequipAxis.X && draggable.Part.EquippedGrid.Y == Attachment.UnequipAxis.Y)
		{
			Mech.EnhancementCalculator.Cal(draggable.Part, null, default(Mech.Data.GridAxis));
		}

		if (draggable.Part is Mech.Data.WeaponAttachment)
		{
			// Weapons show their level in lvText, so the rarity row is hidden. SetIntStat turns it
			// back on for a later non-weapon part.
			levelStat.gameObject.SetActive(false);
		}
		else
		{
			levelStat.SetIntStat("RARITY", draggable.Part.Level);
		}
		
		armorStat.SetIntStat("ARMOR", (int) draggable.Part.MaxArmor.Value, (int) draggable.Part.EnhancedProperty.MaxArmor
			.EnhanceValue);
		description.SetDescription(AttachmentLocalization.GetDescLocalization(draggable.Part.Id));
		
		// The explosion row is only created by the first part with positive ExplosionDamage; a
		// part with zero or less hides the row if it already exists.
		if (draggable.Part.ExplosionDamage > 0)
		{
			if (explosionDamageStat == null)
			{
				// Placed directly after the armor row: with armor at index 1 the new row goes to
				// index 2, pushing the description down.
				CreateStatObject(basicStatPrefab, armorStat.transform.GetSiblingIndex() + 1);
				explosionDamageStat = prefabObject.GetComponent<ItemDetailStat>();
			}

			// Displayed as a negative number, e.g. ExplosionDamage 30 shows -30.
			explosionDamageStat.SetFloatStat("EXPLOSION DAMAGE", draggable.Part.ExplosionDamage * -1);
		}
		else if(explosionDamageStat != null)
		{
			 explosionDamageStat.gameObject.SetActive(false);
		}

		// Every enhancement row is hidden here; only an enhancer or vehicle part further down
		// fills some of them again.
		for (int i = 0; i < enhanceStatList.Count; i++)
		{
			enhanceStatList[i].gameObject.SetActive(false);
		}

		if (draggable.Part is Mech.Data.WeaponAttachment)
		{
			EnableWeaponStats(true);
			
			weapon = (Mech.Data.WeaponAttachment)draggable.Part;

			var fireType = weapon.Spec.IsAutoFire ? "AUTO" : "MANUAL";

			// Only weapons show their level in the badge, which is why the name moves to
			// rightNamePos here.
			lvText.text = draggable.Part.Level.ToString();
			lvText.transform.parent.gameObject.SetActive(true);
			((RectTransform) nameText.transform).anchoredPosition3D = rightNamePos;
			levelPr.SetLevelPR(AttachmentLocalization.GetTypeLocalization(weapon.WeaponType),
				UIController.Instance.GetSketchSprite(draggable.Part.Model), UIController.Instance.GetGridStyleSprite(draggable.Part.GridStyle),
				MechStatCalculator.Instance.GetAttachmentPR(draggable.Part), fireType);

			if (attackStat == null)
			{
				// The argument is evaluated before Instantiate adds the row, so it is the index of
				// the current last child: with rarity, armor, description (count 3) the attack row
				// takes index 2 and the description stays last.
				CreateStatObject(basicStatPrefab, statRoot.childCount - 1);
				attackStat = prefabObject.GetComponent<ItemDetailStat>();
			}

			// Attack is computed twice with the same formula, once from raw spec values and once
			// with enhanced damage, ammo and reload (fire rate is never enhanced). The difference
			// becomes the bracketed bonus.
			var originalAttack = Formula.CalculationAttack(weapon.Spec.Damage.Value, weapon.Spec.MaxAmmo,
				weapon.Spec.FireRate, weapon.Spec.ReloadTime);
			// A FinalValue of 0 is treated as no enhancement and falls back to the spec value, for
			// damage, ammo and reload alike.
			var enhancedDamage = draggable.Part.EnhancedProperty.Damage.FinalValue == 0
				? weapon.Spec.Damage.Value
				: draggable.Part.EnhancedProperty.Damage.FinalValue;
			var enhancedAmmo = draggable.Part.EnhancedProperty.MaxAmmo.FinalValue == 0
				? weapon.Spec.MaxAmmo
				: draggable.Part.EnhancedProperty.MaxAmmo.FinalValue;
			var enhancedReload = draggable.Part.EnhancedProperty.ReloadTime.FinalValue == 0
				? weapon.Spec.ReloadTime
				: draggable.Part.EnhancedProperty.ReloadTime.FinalValue;
			var enhanceAttack = Formula.CalculationAttack(enhancedDamage, (int) enhancedAmmo, weapon.Spec.FireRate,
				enhancedReload);
			
			// SetIntStat adds the delta back, so originalAttack 100 and enhanceAttack 120 display
			// as 120 [+20].
			attackStat.SetIntStat("ATTACK", originalAttack, enhanceAttack - originalAttack);

			if (reload_fireRateStat == null)
			{
				CreateStatObject(basicDoubleStatPrefab, statRoot.childCount - 1);
				reload_fireRateStat = prefabObject.GetComponent<ItemDetailDoubleStat>();
			}
			
			reload_fireRateStat.SetLeftFloatStat("RELOAD", weapon.Spec.ReloadTime, "s", (float)Math.Round(draggable.Part.EnhancedProperty.ReloadTime.EnhanceValue, 1));
			// The right-hand value is 60 divided by FireRate, rounded to one decimal: FireRate 0.5
			// yields 120 before the rpm suffix.
			reload_fireRateStat.SetRightFloatStat("FIRE RATE", (float)Math.Round(60 / weapon.Spec.FireRate, 1), " rpm");

			if (ammo_rangeStat == null)
			{
				CreateStatObject(basicDoubleStatPrefab, statRoot.childCount - 1);
				ammo_rangeStat = prefabObject.GetComponent<ItemDetailDoubleStat>();
			}
			
			ammo_rangeStat.SetLeftIntStat("AMMO", weapon.Spec.MaxAmmo, draggable.Part.EnhancedProperty.MaxAmmo.EnhanceValue);
			ammo_rangeStat.SetRightIntStat("RANGE", (int) weapon.Spec.Range);
		}
		else
		{
			EnableWeaponStats(false);

			if(draggable.Part is Mech.Data.AttachmentEnhancer)
			{
				// An enhancer lists the stats it boosts; only the four types matched below get a
				// row, and any other type is dropped.
				Mech.Data.AttachmentEnhanceProperty properties = ((Mech.Data.AttachmentEnhancer)draggable.Part).AttachmentEnhancement;
				levelPr.SetLevelPR("MOD", UIController.Instance.GetSketchSprite(draggable.Part.Model),
					UIController.Instance.GetGridStyleSprite(draggable.Part.GridStyle),
					MechStatCalculator.Instance.GetAttachmentPR(draggable.Part), string.Empty);

				lvText.transform.parent.gameObject.SetActive(false);
				((RectTransform) nameText.transform).anchoredPosition3D = leftNamePos;

				// Cleared before refilling so entries from the previously shown part do not carry
				// over.
				enhancerList.Clear();

				if (properties != null)
				{
					for (int i = 0; i < properties.Enhancements.Length; i++)
					{
						if (properties.Enhancements[i].Enhance == Mech.Data.EnhanceType.Ammo)
						{
							// Dictionary.Add throws on a repeated key, so each enhance type may
							// appear at most once in Enhancements.
							enhancerList.Add("AMMO", properties.Enhancements[i]);
						}
						else if (properties.Enhancements[i].Enhance == Mech.Data.EnhanceType.MaxArmor)
						{
							enhancerList.Add("ARMOR", properties.Enhancements[i]);
						}
						else if (properties.Enhancements[i].Enhance == Mech.Data.EnhanceType.ATK)
						{
							enhancerList.Add("ATTACK", properties.Enhancements[i]);
						}
						else if (properties.Enhancements[i].Enhance == Mech.Data.EnhanceType.ReloadTime)
						{
							enhancerList.Add("RELOAD TIME", properties.Enhancements[i]);
						}
					}

					// Runs only when properties exist; with null properties, every enhancement row
					// stays hidden from the loop above.
					SetupEnhanceStat(true);
				}
			}
			else if(draggable.Part != null)
			{
				// Any other non-weapon part reads VehicleEnhancement, and only its WalkSpeed entry
				// becomes a row.
				Mech.Data.VehicleEnhanceProperty properties = draggable.Part.VehicleEnhancement;
				levelPr.SetLevelPR("Attachment", UIController.Instance.GetSketchSprite(draggable.Part.Model),
					UIController.Instance.GetGridStyleSprite(draggable.Part.GridStyle),
					MechStatCalculator.Instance.GetAttachmentPR(draggable.Part), string.Empty);

				lvText.transform.parent.gameObject.SetActive(false);
				((RectTransform) nameText.transform).anchoredPosition3D = leftNamePos;

				enhancerList.Clear();

				if (properties != null)
				{
					for (int i = 0; i < properties.Enhancements.Length; i++)
					{
						if (properties.Enhancements[i].Enhance == Mech.Data.EnhanceType.WalkSpeed)
						{
							enhancerList.Add("SPEED", properties.Enhancements[i]);
						}
					}

					SetupEnhanceStat(false);
				}
			}
		}

		// Scrolls back to the top so a new part's card opens at its first row.
		scrollRect.verticalNormalizedPosition = 1;
	}

	public SellPartsView GetSellView()
	{
		return sellView;
	}

	/// <summary>
	/// True only while this object and all its parents are active.
	/// </summary>
	public bool IsShowItemDetail()
	{
		if (gameObject.activeInHierarchy)
			return true;
		return false;
	}
	
	//업그레이드 상태에서 남은 업그레이드 시간을 표시해주기위해
	private void Update()
	{
		// Runs every frame, but does work only while the shown part is in the upgrade state.
		if (attachment.Part == null)
			return;
		
		if (GameMain.Instance.Player.PlayerUpgrade.CheckPartIsUpgradeState(attachment.Part.Id, attachment.Part.PlayerPartId) == false)
			return;

		if (totalUpgradeTime == -1)
		{
			SetUpgradeTime();//업그레이드 총 소요시간을 설정해준다.
		}
		
		var remainTime = (long) UpgradeCounter.Instance.GetRemainTime(attachment.Part.PlayerPartId);//남은 업그레이드 시간을 초단위로 받아온다.
		// Elapsed seconds fill the bar, whose Max CheckButtons set from the same requirement. For
		// example, a total of 600 with 450 remaining gives 150, shown as 151 until remaining
		// reaches 0 and the bar is set to exactly 600.
		var gageValue = (int) (totalUpgradeTime - remainTime); //progressbar 에 적용할 value
		progressbar.Value = gageValue + 1;

		strTime = UpgradeCounter.Instance.GetUpgradeRemainTimeString(attachment.Part.PlayerPartId, 3); 
		upgradeRemainTimeStringBuilder.Length = 0;
		upgradeRemainTimeStringBuilder.AppendFormat(strUpgradeRemainFormat, strTime);

		speedUpCost = UpgradeCounter.Instance.GetSpeedUpUpgradeCost(attachment.Part.PlayerPartId);
		// A negative cost is shown as FREE, while zero still shows the number 0.
		if (speedUpCost >= 0)
			speedupCostText.text = speedUpCost.ToString();
		else 
			speedupCostText.text = "FREE";

		upgradeRemainTimeText.text = upgradeRemainTimeStringBuilder.ToString();

		//업그레이드가 완료되면 게이지를 꽉 채운다.
		if (remainTime <= 0)
		{
			progressbar.Value = totalUpgradeTime;
		}
	}

	/// <summary>
	/// Loads the duration of the upgrade to the next level from the part's upgrade asset; Update
	/// and OnUpgradeStart both call it.
	/// </summary>
	public void SetUpgradeTime()
	{
		upgradeData = new Util.UpgradeDataAssetCreateRequest(attachment.Part.Id, false).CreatedAsset;
		if (upgradeData != null)
		{
			// Indexed by Level + 1 because the running upgrade leads to the next level: a level 3
			// part reads entry 4.
			totalUpgradeTime = upgradeData.UpgradeRequirement[attachment.Part.Level + 1].Second;
			return;
		}
		
		// Without an asset, totalUpgradeTime stays -1, so Update calls this again on the next
		// frame and logs once per frame.
		Debug.LogWarning("Invalid attachment.Part Id: " + attachment.Part.Id.ToString());
	}
	
	public Button GetSpeedupBtn()
	{
		return speedUpButton;
	}

	#region Callback Function

	/// <summary>
	/// Three checks run in order: a free upgrade slot, a weapon part, and not having both grid
	/// coordinates differ from UnequipAxis while matchmaking is not Idle. The first failure shows
	/// its warning and leaves the panels unchanged.
	/// </summary>
	private void OpenUpgradeView()
	{
		// 부품 업그레이드 가능한지 알아보기. = 빈슬롯 or 제작대기 슬롯
		if (GameMain.Instance.Player.PlayerUpgrade.CheckEmptyUpgradeSlot() == false) 
		{
			UIController.Instance.FadeOutModal.ShowWarningMsg("No Upgrade Slot");
			return;
		}
		
		if (attachment.Part is Mech.Data.WeaponAttachment == false)
		{
			UIController.Instance.FadeOutModal.ShowWarningMsg("Can't upgrade");
			return;
		}

		if (IxsaNia.Constants.Attachment.UnequipAxis.X != attachment.Part.EquippedGrid.X &&
		    IxsaNia.Constants.Attachment.UnequipAxis.Y != attachment.Part.EquippedGrid.Y &&
		    DraraVan.MatchmakingControl.Instance.MatchStatus !=
		    DraraVan.MatchmakingStatus.Idle)
		{
			UIController.Instance.FadeOutModal.ShowWarningMsg(
				"Unable to upgrade items in the equipment while waiting for the battle");
			return;
		}
		
		// Swaps the inventory and sell panels for the upgrade panel; the detail card stays, and
		// its close and upgrade buttons are hidden while the upgrade view is open.
		uGUIManager.instance.HidePanelInst("Inventory", false, false);
		uGUIManager.instance.HidePanelInst("SellParts", false, false);
		uGUIManager.instance.ShowPanelInst("UpgradeParts", true, true, false);
		
		closeButton.gameObject.SetActive(false);
		openUpgradeButton.gameObject.SetActive(false);

		// For a part at UnequipAxis, the sell button is offered again unless the UpgradeWeapon
		// tutorial is still pending.
		if (IxsaNia.Constants.Attachment.UnequipAxis.X == attachment.Part.EquippedGrid.X &&
        	IxsaNia.Constants.Attachment.UnequipAxis.Y == attachment.Part.EquippedGrid.Y)
		{
			if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeWeapon) == false)
			{	
				openSellButton.gameObject.SetActive(true);
			}
		}
		
		if (TutorialController.Instance != null) TutorialController.Instance.CallNext(openUpgradeButton.gameObject);
		upgradeView.Init(attachment.Part);
	}

	private void OpenSellView()
	{
		
		// Selling is refused when both grid coordinates differ from UnequipAxis; that path changes
		// nothing else.
		if (IxsaNia.Constants.Attachment.UnequipAxis.X != attachment.Part.EquippedGrid.X &&
		    IxsaNia.Constants.Attachment.UnequipAxis.Y != attachment.Part.EquippedGrid.Y)
		{
			UIController.Instance.FadeOutModal.ShowWarningMsg("Can't Sell.");
			return;
		}
		
		uGUIManager.instance.HidePanelInst("Inventory", false, false);
		uGUIManager.instance.HidePanelInst("UpgradeParts", false, false);
		uGUIManager.instance.ShowPanelInst("SellParts", true, true, false);
		
		closeButton.gameObject.SetActive(false);
		openSellButton.gameObject.SetActive(false);
		// While the sell view is open, the upgrade button is shown again only if the part is below
		// MaxLevel.
		openUpgradeButton.gameObject.SetActive(attachment.Part.Level < attachment.Part.MaxLevel);
		
		sellView.Init(attachment.Part);
	}

	/// <summary>
	/// Close handler: clears the selected card in the inventory, refreshes the vehicle upgrade
	/// button, returns the 3D view to the hangar root and steps the tutorial back.
	/// </summary>
	private void CloseDetailPnale()
	{
		UIController.Instance.HangarScreen.InventoryManager.CancelPartCard();
		UIController.Instance.HangarScreen.BottomBarController.CheckVehicleUpgradeBtn();
		UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.Hangar);

		if (TutorialController.Instance != null) TutorialController.Instance.CallPrevious();
	}

	/// <summary>
	/// Shared exit from the upgrade view; the tutorial step back is skipped while OnUpgradeStart
	/// holds callTutorialPrevious false.
	/// </summary>
	private void CloseUpgradeView()
	{
		if (TutorialController.Instance != null && callTutorialPrevious)
		{
			TutorialController.Instance.CallPrevious();
		}

		InitDetailButton();
	}

	private void OnUpgradeStart()
	{
		//총 업그레이드 시간을 계산해준다. 
		SetUpgradeTime();
		
		attachment.CheckUpgradeState();
		
		//튜토리얼 컨트롤러가 있고, 현재 진행중인 튜토리얼로 업그레이드를 완료한 상황이면 updrade view 를 닫을때 미션 시작버튼이 호출되는 현상을 막기위해 flag 처리한다.  
		if (TutorialController.Instance != null && TutorialController.Instance.CurrentPack != null)
		{
			if (TutorialController.Instance.CurrentPack.TutorialName == TutorialChapter.UpgradeWeapon.ToString())
			{
				callTutorialPrevious = false;
			}
		}
		// Invoking the button runs CloseUpgradeView synchronously, so the flag must be set before
		// this call and restored after it.
		closeUpgradeButton.onClick.Invoke();
		CheckButtons();
		
		//튜토리얼 업그레이드는 완료했지만 화면 리셋으로 인해 업그레이드 뷰를 닫은 상태가 되기 때문에 다시 튜토리얼 컨트롤러가 이전으로 돌아가도록 call previous 해준다.
		if (TutorialController.Instance != null && TutorialController.Instance.CurrentPack != null)
		{
			if (TutorialController.Instance.CurrentPack.TutorialName == TutorialChapter.UpgradeWeapon.ToString())
			{
				callTutorialPrevious = true;
			}
		}
	}

	private void OnSellSuccess()
	{
		// Invoking closeButton runs CloseDetailPnale; InitDetailButton then restores the buttons
		// and brings back the inventory panel.
		closeButton.onClick.Invoke();
		InitDetailButton();
	}

	/// <summary>
	/// Returns from the sell or upgrade view to the plain card: the close button comes back, the
	/// other buttons are re-derived from the part's state, and the inventory panel is shown again.
	/// </summary>
	private void InitDetailButton()
	{
		closeButton.gameObject.SetActive(true);
		CheckButtons();

		uGUIManager.instance.HidePanelInst("UpgradeParts", true, false);
		uGUIManager.instance.HidePanelInst("SellParts", true, false);
		uGUIManager.instance.ShowPanelInst("Inventory", true, true, false);
	}

	/// <summary>
	/// Uses the speedUpCost last written by Update; without enough gems, the gem shop opens instead
	/// of sending the request, and a negative cost passes for any non-negative gem count.
	/// </summary>
	private void SpeedUpUpgrade()
	{
		//젬이 충분한지 확인한다.
		if (GameMain.Instance.Player.Gems < speedUpCost)
		{
			UIController.Instance.ShopView.OpenShopView(ShopView.ShopType.Gems);
			UIController.Instance.FadeOutModal.ShowWarningMsg("not enough gems");
			return;
		}
		
		if (TutorialController.Instance != null) TutorialController.Instance.CallNext(speedUpButton.gameObject);
		// This method does not refresh the card itself; a refresh comes through
		// UpgradeCompletedEvent.
		GameSparksManager.Instance.UpgradeWeaponWorkDone(attachment.Part.PlayerPartId, true);
	}

	/// <summary>
	/// Refreshes whichever part is shown, whatever playerPartId is, after resetting the time
	/// sentinel so the next upgrade reloads its duration.
	/// </summary>
	private void UpgradeCompletedEvent(int playerPartId)
	{
		totalUpgradeTime = -1;
		SetPartDetail(attachment);
	}

	#endregion

	#region Function

	/// <summary>
	/// Walks enhancerList in enumeration order, overwriting pooled rows by index and instantiating
	/// a row only when the pool runs out; only the first entry gets first = true. With 3 pooled
	/// rows and 4 entries, rows 0 to 2 are reused and one row is added.
	/// </summary>
	private void SetupEnhanceStat(bool isEnhancer)
	{
		int index = 0;
		int totalCount = enhanceStatList.Count;
		bool first = true;

		foreach (var keyValue in enhancerList)
		{
			if (index + 1 <= totalCount)
			{
				enhanceStatList[index].SetEnhanceInfo(first, keyValue.Key, keyValue.Value, true);
			}
			else
			{
				// Inserted before the current last child, which keeps the description row at the
				// bottom.
				CreateStatObject(enhanceStatPrefab, statRoot.childCount - 1);

				ItemDetailEnhanceStat stat = prefabObject.GetComponent<ItemDetailEnhanceStat>();
				stat.SetEnhanceInfo(first, keyValue.Key, keyValue.Value, true);

				enhanceStatList.Add(stat);
			}

			index++;
			first = false;
		}
	}

	/// <summary>
	/// Only rows that already exist are toggled; rows never created need no change.
	/// </summary>
	private void EnableWeaponStats(bool enable)
	{
		if (attackStat != null)
			attackStat.gameObject.SetActive(enable);
		if (reload_fireRateStat != null)
			reload_fireRateStat.gameObject.SetActive(enable);
		if (ammo_rangeStat != null)
			ammo_rangeStat.gameObject.SetActive(enable);
	}

	/// <summary>
	/// Instantiates a row under statRoot at unit scale and stores it in prefabObject. A
	/// siblingIndex of 0 means leave the row at the end, so this method cannot move a row to the
	/// top.
	/// </summary>
	private void CreateStatObject(GameObject prefab, int siblingIndex = 0)
	{
		prefabObject = Instantiate(prefab, statRoot);

		if (prefabObject != null)
		{
			prefabObject.transform.localScale = Vector3.one;
			if (siblingIndex != 0)
				prefabObject.transform.SetSiblingIndex(siblingIndex);
		}
	}

	/// <summary>
	/// Derives button visibility from grid state, upgrade state, level, free slots and matchmaking;
	/// it returns early when there is no part.
	/// </summary>
	private void CheckButtons()
	{
		// The SwitchColor component is looked up once and then cached.
		if (switchUpgradeBtnColor == null)
		{
			switchUpgradeBtnColor = openUpgradeButton.GetComponent<SwitchColor>();
		}

		if (attachment.Part == null)
			return;
		
		bool isBeingUpgrade = GameMain.Instance.Player.PlayerUpgrade.CheckPartIsUpgradeState(attachment.Part.Id, attachment.Part.PlayerPartId);

		// Selling is hidden when both grid coordinates differ from UnequipAxis or the part is
		// upgrading. Otherwise the sell button is shown unless the UpgradeWeapon tutorial is
		// pending, in which case it keeps its current state.
		if ((IxsaNia.Constants.Attachment.UnequipAxis.X != attachment.Part.EquippedGrid.X &&
		    IxsaNia.Constants.Attachment.UnequipAxis.Y != attachment.Part.EquippedGrid.Y) || isBeingUpgrade)
		{
			openSellButton.gameObject.SetActive(false);
		}
		else if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeWeapon) == false)
		{	
			openSellButton.gameObject.SetActive(true);
		}
		
		if (isBeingUpgrade)
		{
			speedUpButton.gameObject.SetActive(true);
			openUpgradeButton.gameObject.SetActive(false);
			maxLevel.SetActive(false);

			upgradeData = new Util.UpgradeDataAssetCreateRequest(attachment.Part.Id, false).CreatedAsset;
			if (upgradeData != null)
			{
				// Bar Max uses the same next-level requirement that SetUpgradeTime loads, so
				// Update's elapsed seconds fill it exactly.
				progressbar.Max = upgradeData.UpgradeRequirement[attachment.Part.Level + 1].Second;
				return;
			}
			
		}
		else
		{
			bool haveEmptySlot = GameMain.Instance.Player.PlayerUpgrade.CheckEmptyUpgradeSlot();

			speedUpButton.gameObject.SetActive(false);

			if (attachment.Part is Mech.Data.WeaponAttachment == false) 
			{
				openUpgradeButton.gameObject.SetActive(false);
				maxLevel.SetActive(false);
				return;
			}

			// At or above MaxLevel the upgrade button is replaced by the max-level label and no
			// further checks run.
			bool maxActive = attachment.Part.Level >= attachment.Part.MaxLevel;
			openUpgradeButton.gameObject.SetActive(maxActive == false);
			maxLevel.SetActive(maxActive);
			
			if (maxActive == true)
				return;

			var enableUpgradeButton = true;
			
			if (haveEmptySlot == false)
			{
				enableUpgradeButton = false;
			}
			else if (DraraVan.MatchmakingControl.Instance.MatchStatus !=
			    DraraVan.MatchmakingStatus.Idle &&
			    IxsaNia.Constants.Attachment.UnequipAxis.X != attachment.Part.EquippedGrid.X &&
			    IxsaNia.Constants.Attachment.UnequipAxis.Y != attachment.Part.EquippedGrid.Y)
			{
				enableUpgradeButton = false;
			}

			// Disabling the Button component keeps it visible but unclickable; SwitchColor gives
			// it the matching look.
			openUpgradeButton.enabled = enableUpgradeButton;
			if (enableUpgradeButton)
			{
				switchUpgradeBtnColor.SwitchOn();
			}
			else
			{
				switchUpgradeBtnColor.SwitchOff();
			}
		}
	}

	private void PurchasedCallback(bool success)
	{
	}

	#endregion

}
