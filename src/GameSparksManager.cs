/*
 * Runs the game's client side of the GameSparks backend from one persistent Unity object. Most
 * public methods build a request, usually a LogEventRequest with an event key and attributes, and
 * send it. The response handler then either shows an error or copies server data into
 * GameMain.Instance.Player and the UI singletons. Login is a chain: an authentication call reports
 * through OnLoginResponse, then GetPlayerInfo, CheckVersion, a tutorial sync, a coroutine that
 * loads the inventory over several frames, and the workshop list, which ends by loading the hangar
 * scene. Many calls wrap their work in ConnectLoadingScreen LoadingRequest/LoadingCompleted, and
 * most error paths go through ConnectionErrorMsg. The last region converts plain objects to and
 * from GSData by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using GameSparks;
using GameSparks.Api;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Newtonsoft.Json;
using GameAnalyticsSDK;
using Mech.Data;
using IxsaNia;
using DraraVan;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton MonoBehaviour that survives scene loads. Server calls are asynchronous, so the state
/// kept between a request and its response lives in the private fields below.
/// </summary>
public class GameSparksManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to run Awake; later copies destroy themselves, so other scripts
	/// reach the live object only through this field.
	/// </summary>
	public static GameSparksManager Instance;

	/// <summary>
	/// Result callback used by SetPlayerDisplayName; true means the name change succeeded on the
	/// server.
	/// </summary>
	public delegate void CallBack(bool result);

	[SerializeField]
	private GameObject gameanalyticsObj;
	/// <summary>
	/// Written by whichever authentication method ran last and saved to PlayerPrefs "LoginType"
	/// only when the login response has no errors.
	/// </summary>
	private string loginType;
	/// <summary>
	/// Holds the account details from OnPlayerInfoResponse until CheckVersionCB runs. The version
	/// check is sent in between, and its callback reads every player field from here.
	/// </summary>
	private AccountDetailsResponse detailResponse;

	/// <summary>
	/// Caller's login callback, shared by all authentication methods. A second login started before
	/// the first response arrives replaces it, together with loginType.
	/// </summary>
	private Action<string> gameSparksLoginCB;

	/// <summary>
	/// Keeps the first instance across scene loads and destroys later copies. The analytics object
	/// is switched off so analytics starts only after the post-login chain reaches CheckVersionCB.
	/// </summary>
	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
		else
		{
			Destroy(this.gameObject);
		}

		gameanalyticsObj.SetActive(false);
	}

	#region Authentication

	/// <summary>
	/// Sends the running app version to the server, which decides whether it is allowed; the raw
	/// response goes to the callback. CheckVersionCB treats a non-timeout error from it as an
	/// outdated version.
	/// </summary>
	public void CheckVersion(string version, Action<LogEventResponse> callback)
	{
		new LogEventRequest().SetEventKey("GameVersionChk")
			.SetEventAttribute("version", version).Send(callback);
	}

	/// <summary>
	/// All four authentication methods follow the same pattern: store the callback and a login type
	/// tag, then route the response to OnLoginResponse. The callback gets an empty string on
	/// success or the error JSON on failure.
	/// </summary>
	public void DeviceAuthentication(string displayName, Action<string> callback)
	{
		gameSparksLoginCB = callback;
		loginType = "Device";

		new DeviceAuthenticationRequest().SetDisplayName(displayName).Send(OnLoginResponse);
	}

	public void FacebookAuthentication(string accessToken, Action<string> callback)
	{
		gameSparksLoginCB = callback;
		loginType = "FB";

		new FacebookConnectRequest().SetAccessToken(accessToken).Send(OnLoginResponse);
	}

	public void GooglePlayAuthentication(string authCode, Action<string> callback)
	{
		gameSparksLoginCB = callback;
		loginType = "Google";

		new GooglePlusConnectRequest().SetCode(authCode).Send(OnLoginResponse);
	}

	/// <summary>
	/// The Game Center identity-verification values are forwarded unchanged; the server is left to
	/// check the signature.
	/// </summary>
	public void GameCenterAuthentication(string displayName, string externalId, string publicKeyUrl, 
		string salt, string signature, long timeStamp, Action<string> callback)
	{
		gameSparksLoginCB = callback;
		loginType = "GameCenter";

		new GameCenterConnectRequest()
			.SetDisplayName(displayName)
			.SetExternalPlayerId(externalId)
			.SetPublicKeyUrl(publicKeyUrl)
			.SetSalt(salt)
			.SetSignature(signature)
			.SetTimestamp(timeStamp)
			.Send(OnLoginResponse);
	}

	/// <summary>
	/// Reports the login outcome through gameSparksLoginCB, which may be null. An empty string
	/// means success and anything else is the server's error JSON. Loading the player's data is
	/// left to the caller, which starts it with GetPlayerInfo.
	/// </summary>
	public void OnLoginResponse(AuthenticationResponse response)
	{
		if (response.HasErrors)
		{
			if(gameSparksLoginCB != null)
			{
				gameSparksLoginCB(response.Errors.JSON);
			}
			
			Debug.Log("Authenticate fail:" + response.Errors.JSON);
			return;
		}

		// Remembered only after a successful login, so a failed attempt leaves the previously
		// saved login type in place.
		PlayerPrefs.SetString("LoginType", loginType);

		if (gameSparksLoginCB != null)
		{
			gameSparksLoginCB(string.Empty);
		}
    }

    #endregion

    #region AccountDetailsRequest

    /// <summary>
    /// First step of the post-login chain. Its response leads on to the version check, tutorial
    /// sync, inventory load and workshop list.
    /// </summary>
    public void GetPlayerInfo()
	{
        new AccountDetailsRequest().Send(OnPlayerInfoResponse);
    }

    /// <summary>
    /// On error, shows a localized message and stops the chain. On success, keeps the response in
    /// detailResponse and sends the version check.
    /// </summary>
    void OnPlayerInfoResponse(AccountDetailsResponse response)
    {
		if (response.HasErrors)
		{
			string errorMsg = ServerErrorLocalization.GetLocalization(response.Errors.JSON);
			// A timeout is detected by a substring search of the error JSON. Only that case gets
			// an action that returns to the login scene; other errors show the message with no
			// follow-up action.
			if(response.Errors.JSON.Contains("timeout"))
            {
				LoginControl.Instance.ShowMessage(errorMsg, () => { SceneManager.LoadScene("Exobot_Login"); }, null);
            }
            else
            {
				LoginControl.Instance.ShowMessage(errorMsg, null, null);
				
			}

			Debug.LogError("Player Info Response Error: " + response.Errors.JSON);
			return;
		}

		// Must be stored before CheckVersion is sent, because CheckVersionCB builds the player
		// from this field rather than from its own response.
		detailResponse = response;

		CheckVersion(Application.version, CheckVersionCB);
	}

	/// <summary>
	/// Treats any non-timeout error as an outdated client. The message comes from the error's
	/// "Invalid_Version" field, its first action opens a store URL and its second quits the
	/// application. On success it fills the local player from detailResponse and carries the login
	/// chain on.
	/// </summary>
	private void CheckVersionCB(LogEventResponse response)
    {
		Debug.Log("CheckVersionCB");
		if (response.HasErrors)
		{
			string errorMsg = ServerErrorLocalization.GetLocalization(response.Errors.JSON);
			if (response.Errors.JSON.Contains("timeout"))
			{
				LoginControl.Instance.ShowMessage(errorMsg, () => { SceneManager.LoadScene("Exobot_Login"); }, null);
			}
			else
			{
				LoginControl.Instance.ShowMessage(response.Errors.GetString("Invalid_Version"), () => {
					Application.OpenURL("https://play.google.com/store/apps/details?id=com.ElvaLio.IxsaNia");
				}, () =>
				{
					Application.Quit();
				});
			}

			return;
		}

		// Most stats come from ScriptData keys, but RankPoint is read from the account Currencies
		// under "RankPoints". Missing keys leave the nullable fields null.
		PlayerInfoData data = new PlayerInfoData();
		data.DisplayName = detailResponse.DisplayName;
		data.UserId = detailResponse.UserId;
		data.PlayerId = detailResponse.ScriptData.GetInt("userKey");
		data.AllianceName = detailResponse.ScriptData.GetString("alliance");
		data.Level = detailResponse.ScriptData.GetInt("level");
		data.MaxExp = detailResponse.ScriptData.GetInt("expNext");
		data.CurrentExp = detailResponse.ScriptData.GetInt("expCurrent");
		data.RankPoint = detailResponse.Currencies.GetInt("RankPoints");
		data.Wins = detailResponse.ScriptData.GetInt("wins");
		data.MaxStreak = detailResponse.ScriptData.GetInt("maxChainKills");
		data.MaxDamage = detailResponse.ScriptData.GetInt("maxDmg");
		data.MaxKills = detailResponse.ScriptData.GetInt("maxKills");
		data.Avg_Damage = detailResponse.ScriptData.GetInt("avgDmg");
		data.League = detailResponse.ScriptData.GetInt("league");
		data.RewardLeague = detailResponse.ScriptData.GetInt("reward_league");
		data.RewardLevel = detailResponse.ScriptData.GetInt("reward_level");

		// TypeNameHandling.Auto lets JSON that carries $type entries produce the derived types
		// those entries name, instead of only the declared type.
		var settings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto
		};

		// Each server entry gives a DataId, from which a vehicle asset is created. Its JsonData is
		// then laid over that asset with PopulateObject, so fields absent from the JSON keep the
		// asset's values. Mech order follows the server list, and attachments later find their
		// mech by MechIndex into this order.
		var mechList = JsonConvert.DeserializeObject<PlayerVehicle[]>(detailResponse.ScriptData.GetGSData("mechList").JSON, settings);
		PlayerMech[] mechs = new PlayerMech[mechList.Length];

		for (int i = 0; i < mechList.Length; i++)
		{
			mechs[i] = new PlayerMech();
			mechs[i].Vehicle = new Util.VehicleDataAssetCreateRequest(mechList[i].DataId).CreatedAsset;

			JsonConvert.PopulateObject(mechList[i].JsonData, mechs[i].Vehicle);
		}

		data.Mechs = mechs;

		// The three account currency balances are passed as ints together with the parsed player
		// data.
		GameMain.Instance.Player.SetupPlayerInfo(data, (int)detailResponse.Currency1, (int)detailResponse.Currency2, (int)detailResponse.Currency3);

		// Both "id" and "cost" must be present: calling .Value on a missing nullable throws
		// InvalidOperationException and ends the chain here.
		var unlockCostData = detailResponse.ScriptData.GetGSData("hangar_unlock_cost");
		int id = unlockCostData.GetInt("id").Value;
		int cost = unlockCostData.GetInt("cost").Value;
		GameMain.Instance.Player.UpdateBattleSlotCost(id, cost);

		var battleList = detailResponse.ScriptData.GetIntList("battleList");
		GameMain.Instance.Player.SetupBattleMechIds(battleList.ToArray());

		// The analytics object is activated and the custom ID set before Initialize, so the
		// session is tagged with the numeric player ID. PlayerId must be present here, or .Value
		// throws.
		gameanalyticsObj.SetActive(true);

		GameAnalyticsSDK.GameAnalytics.SetCustomId(data.PlayerId.Value.ToString());
		GameAnalyticsSDK.GameAnalytics.Initialize();

		// The PlayerPrefs flag is per device. The design event fires only while the stored value
		// is 0 or less and is then set to 1, so reinstalling or clearing prefs would fire it
		// again.
		if (PlayerPrefs.GetInt("FirstLogin", 0) <= 0)
		{
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FirstLogin", 1);
			PlayerPrefs.SetInt("FirstLogin", 1);
		}

		CheckPlayerTutorial();
	}

	/// <summary>
	/// Fetches tutorial state with action 0, no chapter and the default 99 steps. With no chapter
	/// name, TutorialProgress skips its completion branch. Its callback runs on both success and
	/// error, so the inventory load happens either way.
	/// </summary>
	private void CheckPlayerTutorial()
	{
		TutorialProgress(() => { GetPlayerInventory(); }, false, null, 99);
	}

	#endregion

	#region PlayerNameRequest

	/// <summary>
	/// Shows the loading screen and completes it after either branch. When bgWork is false, cbFunc
	/// is invoked with true in both branches before cbResult, so it must not be null in that case.
	/// cbResult reports the real outcome.
	/// </summary>
	public void SetPlayerDisplayName(string newName, CallBack cbResult, bool bgWork = true, CallBack cbFunc = null)
	{
		ConnectLoadingScreen.Instance.LoadingRequest();

		new ChangeUserDetailsRequest().SetDisplayName(newName).Send((response) =>
		{
			if (!response.HasErrors)
			{
				if (!bgWork)
				{
					cbFunc(true);
				}
				// Saves the name on the local player first, then copies it to BattlePlayer from
				// the player, so both hold the stored value.
				GameMain.Instance.Player.SavePlayerName(newName);
				GameMain.Instance.BattlePlayer.PlayerName = GameMain.Instance.Player.PlayerName;

				cbResult(true);
			}
			else
			{
				if (!bgWork)
				{
					cbFunc(true);
				}

				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				Debug.Log("Error " + response.Errors.JSON);
				cbResult(false);
			}

			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
	}
	#endregion

	#region Inventory

	public void GetPlayerInventory()
	{
		Debug.Log("LOAD INVENTORY");
        new LogEventRequest_GetPlayerInv().Send(PlayerInventoryResponse);
    }

	/// <summary>
	/// Errors stop the chain with a message. Success hands parsing to a coroutine so the inventory
	/// can be built over several frames.
	/// </summary>
	private void PlayerInventoryResponse(LogEventResponse response)
	{
		if (response.HasErrors)
		{
			ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
			Debug.LogError("Player Inventory Response Error: " + response.Errors.JSON);
			return;
		}
		
		StartCoroutine(WaitToChangeScene(response));
	}

	/// <summary>
	/// Asks the server for the NPC list of a match and gives the raw response to the caller without
	/// any error handling here.
	/// </summary>
	public void GetNpcList(string matchId, Action<LogEventResponse> callback)
	{
		Debug.Log("Get NPC list for match");
		LogEventRequest_GetNpcList req = new LogEventRequest_GetNpcList();
		req.Set_matchId(matchId).Send(callback);
	}

	/// <summary>
	/// Skips one frame, then turns the "inventory" attachments and then the "items" list into game
	/// objects. It yields after each batch so a large inventory does not stall a single frame. Each
	/// list is optional; when one is absent, the matching player setter is not called. It ends by
	/// requesting the workshop list, which continues the login chain.
	/// </summary>
	IEnumerator WaitToChangeScene(LogEventResponse response)
    {
		yield return null;

		var scriptData = response.ScriptData;
		var items = scriptData.GetGSDataList("inventory");
		
		var settings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto
		};

		int count = 0;
		int index = 0;
		// Batch size: about this many entries are deserialized before the coroutine yields a
		// frame.
		int perNum = 5;

		if (items != null)
		{
			var equippableList = new List<EquippableAttachment>();
			count = items.Count;
			while (index < count)
			{
				
				for (int i = index; i < index + perNum && i < count; i++)
				{
					// AttachmentFactory can return null for an entry, and such entries are left
					// out of both the mech and the inventory.
					var temp = AttachmentFactory.CreateAttachment(JsonConvert.DeserializeObject<IxsaNia.PlayerAttachment>(items[i].JSON, settings));
					
					if (temp != null)
					{
						// EquipSide.None marks a part that is only in the inventory. Any other
						// side means MechIndex must be a valid index into the mechs built in
						// CheckVersionCB.
						if (temp.EquippedSide != EquipSide.None)
						{
							// Creates an empty list for that side when the mech has none yet, so
							// the dictionary has an entry for the side before the attachment is
							// connected.
							if (!GameMain.Instance.Player.Mechs[temp.MechIndex].EquippedAttachments.ContainsKey(temp.EquippedSide))
							{
								GameMain.Instance.Player.Mechs[temp.MechIndex].EquippedAttachments[temp.EquippedSide] = new List<EquippableAttachment>();
							}
							
							GameMain.Instance.Player.Mechs[temp.MechIndex].CalculateFullMapGrids();
							GameMain.Instance.Player.Mechs[temp.MechIndex].ConnectToVehicle(temp);
						}

						// Equipped and unequipped attachments both go into the inventory array
						// passed to SetInventoryParts.
						equippableList.Add(temp);
					}
					index++;
				}
				index++;
				yield return null;
			}
			GameMain.Instance.Player.SetInventoryParts(equippableList.ToArray());
		}

		items = scriptData.GetGSDataList("items");
		if (items != null)
		{
			var itemList = new List<Item>();
			count = items.Count;
			index = 0;
			perNum = 5;
			while (index < count)
			{
				for (int i = index; i < index + perNum && i < count; i++)
				{
					PlayerItem data = JsonConvert.DeserializeObject<PlayerItem>(items[i].JSON, settings);
					// Only entries whose DataId is 40000 or more become Item assets. For example,
					// 40012 is built and 39999 is dropped. Kept entries are created from the asset
					// for their DataId and then overwritten with their JsonData.
					if (data.DataId >= 40000)
					{
						Item item = new Util.ItemDataAssetCreateRequest(data.DataId).CreatedAsset;
						JsonConvert.PopulateObject(data.JsonData, item, settings);
						itemList.Add(item);
					}
					index++;
				}
				index++;
				yield return null;
			}

			GameMain.Instance.Player.SetPlayerItems(itemList.ToArray());
		}

		// Runs whether or not either list was present, so the login chain carries on into the
		// workshop request.
		GetWorkshopList();
    }

	public void GetWorkshopList()
	{
		new LogEventRequest().SetEventKey("WorkshopList").Send(WorkshopListResponse);
	}

	/// <summary>
	/// Any error returns the player to the login scene through the message action. A present list
	/// is turned into upgrade slot info. On the normal path it marks the login as finished and
	/// loads the hangar scene.
	/// </summary>
	private void WorkshopListResponse(LogEventResponse response)
	{
		if (response.HasErrors)
		{
			string errorMsg = ServerErrorLocalization.GetLocalization(response.Errors.JSON);
			LoginControl.Instance.ShowMessage(errorMsg, () => { SceneManager.LoadScene("Exobot_Login"); }, null);

			return;
		}

		var workList = response.ScriptData.GetGSDataList("work_list");
		
		if (workList != null)
		{
			int count = workList.Count;

			if(count <= 0)
            {
				return;
            }

			UpgradeSlotInfo[] slotInfos = new UpgradeSlotInfo[count];

			for (int i = 0; i < count; i++)
			{
				slotInfos[i] = new UpgradeSlotInfo();
				int? dataId = workList[i].GetInt("DataId");
				int? playerPartId = workList[i].GetInt("PlayerPartId");
				int? level = workList[i].GetInt("level");
				long? endtime = workList[i].GetLong("endtime");
				int? status = workList[i].GetInt("status");
				// GetBoolean yields a nullable bool, and comparing it to true turns both null and
				// false into false.
				bool isFree = workList[i].GetBoolean("freeInstant") == true ? true : false;

				// Missing fields default to 0, so a malformed slot still produces an
				// UpgradeSlotInfo rather than an exception.
				slotInfos[i].DataId = dataId == null ? 0 : dataId.Value;
				slotInfos[i].PlayerPartId = playerPartId == null ? 0 : playerPartId.Value;
				slotInfos[i].NextLevel = level == null ? 0 : level.Value;
				slotInfos[i].EndTime = endtime == null ? 0 : endtime.Value;
				// Each slot records the local realtimeSinceStartup at the moment the list arrived,
				// next to the server EndTime.
				slotInfos[i].CurrentRealtime = Time.realtimeSinceStartup;
				slotInfos[i].Status = status == null ? 0 : status.Value;
				slotInfos[i].IsFree = isFree;
			}

			GameMain.Instance.Player.PlayerUpgrade.InitInfo(slotInfos);
		}

		// Set before the scene change, so code in the hangar scene can see that the login chain
		// has completed.
		GameMain.Instance.IsAlreadyLogin = true;

		SceneManager.LoadScene("Exobot_Hangar");
	}
	#endregion

	#region Parts

	/// <summary>
	/// Shows the loading screen but does not complete it. The caller's response handler has to call
	/// LoadingCompleted, as with DecomposeAttachment, UpgradeWeapon and UnlockHangarSlot.
	/// </summary>
	public void CraftAttachment(int dataId, Action<LogEventResponse> response)
	{
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest()
			.SetEventKey("CraftAttachment")
			.SetEventAttribute("DataId", dataId)
			.Send(response);
	}

	/// <summary>
	/// Sent under the "SellAttachment" event key with both the data ID and the player's part ID.
	/// </summary>
	public void DecomposeAttachment(int dataId, int playerPartId, Action<LogEventResponse> response)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest()
			.SetEventKey("SellAttachment")
			.SetEventAttribute("DataId", dataId)
			.SetEventAttribute("PlayerPartId", playerPartId)
			.Send(response);
	}

	/// <summary>
	/// Saves an attachment's placement: the mech index, the side as its int value, and the grid X
	/// and Y. The response is only checked for errors, and no loading screen is shown.
	/// </summary>
	public void UpdAttachment(int playerPartId, int mechIndex, EquipSide side, GridAxis axis)
	{
		new LogEventRequest()
			.SetEventKey("UpdAttachment")
			.SetEventAttribute("PlayerPartId", playerPartId)
			.SetEventAttribute("mechIndex", mechIndex)
			.SetEventAttribute("side", (int)side)
			.SetEventAttribute("axisX", axis.X)
			.SetEventAttribute("axisY", axis.Y)
			.Send(OnUpdateAttachmentResponse);
	}

	/// <summary>
	/// This handler compares the error field to "timeout" exactly, while the login handlers search
	/// the JSON for it. A timeout goes through ConnectionErrorMsg; any other error shows the raw
	/// JSON, and closing it returns to the login scene.
	/// </summary>
	void OnUpdateAttachmentResponse(LogEventResponse response)
    {
		if (response.HasErrors)
		{
			if(response.Errors.GetString("error") == "timeout")
            {
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
			}
            else
            {
				UIController.Instance.ModalView.ShowModal(response.Errors.JSON, () => { SceneManager.LoadScene("Exobot_Login"); });
			}
			
			return;
		}
	}
	#endregion

	#region Item
	public void UpgradeWeapon(int playerPartId, Action<LogEventResponse> response)
	{
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest()
			.SetEventKey("UpgradeWeapon")
			.SetEventAttribute("playerPartId", playerPartId)
			.Send(response);
	}

	/// <summary>
	/// speedUp is sent as 1 or 0. UpgradeWeaponWorkDoneResponse handles the result and closes the
	/// loading screen on both paths.
	/// </summary>
	public void UpgradeWeaponWorkDone(int playerPartId, bool isSpeedUp = false)
	{
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest()
			.SetEventKey("WeaponWorkDone")
			.SetEventAttribute("PlayerPartId", playerPartId)
			.SetEventAttribute("speedUp", isSpeedUp ? 1 : 0)
			.Send(UpgradeWeaponWorkDoneResponse);
	}

	/// <summary>
	/// While the UpgradeWeapon tutorial is pending, finishing the work also completes that chapter.
	/// The upgraded attachment then replaces the old one, and any change in gems is logged before
	/// it is saved.
	/// </summary>
	private void UpgradeWeaponWorkDoneResponse(LogEventResponse response)
	{
		if (response.HasErrors)
		{
			if (response.Errors.GetString("error") == "timeout")
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
			}
			else
			{
				UIController.Instance.ModalView.ShowModal(response.Errors.JSON, () => { SceneManager.LoadScene("Exobot_Login"); });
			}

			ConnectLoadingScreen.Instance.LoadingCompleted();
			return;
		}

		if(GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeWeapon))
        {
			// Chapter name given and steps left at 99, so TutorialProgress treats this as the
			// chapter's completion: it closes the tutorial UI and logs a completion event.
			TutorialProgress(null, true, TutorialChapter.UpgradeWeapon.ToString());
			int step = UIController.Instance.GetTutorialStep(TutorialChapter.UpgradeWeapon, "DetailSpeedupBtn");
			GameAnalytics.NewDesignEvent("Tutorial:" + TutorialChapter.UpgradeWeapon.ToString() + ":" + step.ToString());
		}
		
		var settings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto
		};

		var data = response.ScriptData;
		EquippableAttachment attachment = AttachmentFactory.CreateAttachment(JsonConvert.DeserializeObject<IxsaNia.PlayerAttachment>(data.GetGSData("attachment").JSON, settings));
		GameMain.Instance.Player.PlayerUpgrade.UpgradeAttachment(attachment);
		// currency2 is the new gem total after a speed-up. Spent gems equal the absolute
		// difference from the current total, for example 120 before and 100 returned gives 20.
		// This must be computed before SavePlayerGems overwrites the old value.
		int? currency2 = data.GetInt("currency2");

		if (currency2 != null)
        {
			int consumeCurrency = Math.Abs(GameMain.Instance.Player.Gems - currency2.Value);
			GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", consumeCurrency, "SpeedUp", attachment.Id.ToString());
			GameMain.Instance.Player.SavePlayerGems(currency2.Value);
		}
		
		ConnectLoadingScreen.Instance.LoadingCompleted();
	}

	/// <summary>
	/// Buys one unit of a virtual good with currency type 1 unless told otherwise. On success it
	/// only logs the first "item_list" entry and changes no local state.
	/// </summary>
	public void BuyVirtualGoods(string itemId, int currency = 1)
	{
		new BuyVirtualGoodsRequest()
			.SetQuantity(1)
			.SetCurrencyType(currency)
			.SetShortCode(itemId)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				Debug.Log("Purchase FAIL!");
				return;
			}

			Debug.Log(response.ScriptData.GetGSDataList("item_list")[0]);
		});
	}
	#endregion

	#region Vehicle
	public void UnlockHangarSlot(Action<LogEventResponse> response)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest()
			.SetEventKey("UnlockHangarSlot")
			.Send(response);
	}

	/// <summary>
	/// On success, the server's "battleList" replaces the player's battle mech IDs. The callback
	/// then runs before the loading screen is completed, so the callback sees the screen still up.
	/// </summary>
	public void SetHangarSlot(int playerPartId, int hangarSlot, Action<bool> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest()
			.SetEventKey("SetHangarSlot")
			.SetEventAttribute("playerPartId", playerPartId)
			.SetEventAttribute("hangarSlot", hangarSlot)
			.Send((LogEventResponse response) => {
				if (response.HasErrors)
				{
					ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
					ConnectLoadingScreen.Instance.LoadingCompleted();

					if (callback != null)
						callback(false);
					return;
				}

				var battleList = response.ScriptData.GetIntList("battleList");
				int[] battleIntList = battleList.ToArray();
				GameMain.Instance.Player.SetupBattleMechIds(battleIntList);

				if (callback != null)
					callback(true);

				ConnectLoadingScreen.Instance.LoadingCompleted();
			});

	}
	#endregion

	#region Shop
	/// <summary>
	/// Each "mechList" entry is a JSON string rather than a GSData object, so it is deserialized
	/// directly into VehicleShopData.
	/// </summary>
	public void GetVehicleShopList(Action<VehicleShopData[]> callback)
	{
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("MechShopList").Send((response) =>
		{
			if (response.HasErrors)
			{
				if (response.Errors.GetString("error") == "timeout")
				{
					ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				}
				else
				{
					UIController.Instance.ModalView.ShowModal(response.Errors.JSON, () => { SceneManager.LoadScene("Exobot_Login"); });
				}
				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			var mechArray = response.ScriptData.GetStringList("mechList").ToArray();
			VehicleShopData[] vehicleShopDatas = new VehicleShopData[mechArray.Length];

			for (int i = 0; i < mechArray.Length; i++)
			{
				vehicleShopDatas[i] = new VehicleShopData();
				vehicleShopDatas[i] = JsonConvert.DeserializeObject<VehicleShopData>(mechArray[i]);
			}

			callback(vehicleShopDatas);
		});

		ConnectLoadingScreen.Instance.LoadingCompleted();
	}

	/// <summary>
	/// Applies the server result in order: the battle mech IDs, the new currency and material
	/// totals, then the new mech, then its attachments. The callback receives true only after all
	/// of these are done.
	/// </summary>
	public void PurchaseVehicle(int MechSetId, int hangarSlot, Action<bool> callback)
	{
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest()
			.SetEventKey("PurchaseVehicle")
			.SetEventAttribute("MechSetId", MechSetId)
			.SetEventAttribute("hangarSlot", hangarSlot)
			.Send((LogEventResponse response) => {
				if (response.HasErrors)
				{
					ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
					ConnectLoadingScreen.Instance.LoadingCompleted();

					if (callback != null)
						callback(false);
					return;
				}

				var battleList = response.ScriptData.GetIntList("battleList");
				int[] battleIntList = battleList.ToArray();
				GameMain.Instance.Player.SetupBattleMechIds(battleIntList);

				//Update Items
				var items = response.ScriptData.GetGSDataList("items");
				for(int i = 0; i < items.Count; i++)
                {
					int itemId = items[i].GetInt("Id").Value;
					int amount = items[i].GetInt("Amount").Value;
					int outcome = 0;

                    // IDs below 1000 are currencies, and only Metal and Gems are handled among
                    // them. Other IDs are materials. Amount is the new total, so the logged cost
                    // is the absolute change, for example 500 metal before and 300 after gives
                    // 200.
                    if (itemId < 1000)
                    {
                        if (itemId == (int)CurrencyType.Metal)
                        {
							outcome = Math.Abs(GameMain.Instance.Player.Metal - amount);
							GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Metal", outcome, "Crafting", MechSetId.ToString());
							GameMain.Instance.Player.SavePlayerMetal(amount);
                        }
						else if (itemId == (int)CurrencyType.Gems)
						{
							outcome = Math.Abs(GameMain.Instance.Player.Gems - amount);
							GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", outcome, "Crafting", MechSetId.ToString());
							GameMain.Instance.Player.SavePlayerGems(amount);
						}
					}
                    else
					{
						outcome = Math.Abs(GameMain.Instance.Player.GetItemAmount(itemId) - amount);
						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Material", outcome, "Crafting", MechSetId.ToString());
						GameMain.Instance.Player.UpdatePlayeItems(itemId, amount);
                    }
				}

				//Add Mech Info
				var settings = new JsonSerializerSettings
				{
					TypeNameHandling = TypeNameHandling.Auto
				};
				// Unlike in CheckVersionCB, "mechList" here is a single vehicle object rather than
				// an array.
				PlayerVehicle data = JsonConvert.DeserializeObject<PlayerVehicle>(response.ScriptData.GetGSData("mechList").JSON, settings);
				PlayerMech mech = new PlayerMech();
				mech.Vehicle = new Util.VehicleDataAssetCreateRequest(data.DataId).CreatedAsset;

				JsonConvert.PopulateObject(data.JsonData, mech.Vehicle);

				// The mech is added before the inventory loop, so MechIndex values in that loop
				// can reach the new mech's position in Player.Mechs.
				GameMain.Instance.Player.AddVehicle(mech);

				//Add Attachment
				var inventory = response.ScriptData.GetGSDataList("inventory");
				for (int i = 0; i < inventory.Count; i++)
				{
					EquippableAttachment temp = AttachmentFactory.CreateAttachment(JsonConvert.DeserializeObject<IxsaNia.PlayerAttachment>(inventory[i].JSON, settings));
					if (temp != null)
					{
						if (temp.EquippedSide != EquipSide.None)
						{
							if(!GameMain.Instance.Player.Mechs[temp.MechIndex].EquippedAttachments.ContainsKey(temp.EquippedSide))
                            {
								GameMain.Instance.Player.Mechs[temp.MechIndex].EquippedAttachments[temp.EquippedSide] = new List<EquippableAttachment>();
                            }
								
							GameMain.Instance.Player.Mechs[temp.MechIndex].ConnectToVehicle(temp);
						}
							
						// Every attachment built from the response is added to the inventory,
						// whether it is equipped or not.
						GameMain.Instance.Player.UpdateInventory(true, temp);
					}
				}	
				
				if (callback != null)
					callback(true);

				ConnectLoadingScreen.Instance.LoadingCompleted();
			});
	}

	/// <summary>
	/// vehicleId is used only as the analytics label; the server identifies the vehicle by
	/// vehiclePartId. Attachments listed in "parts_update" are reset, the vehicle named by
	/// "vehicle_sell" is removed, and new totals are applied. The rewards are then logged and
	/// returned.
	/// </summary>
	public void SellVehicle(int vehicleId, int vehiclePartId, Action<bool, RewardData[]> callback)
    {
		new LogEventRequest()
			.SetEventKey("SellVehicle")
			.SetEventAttribute("PlayerPartId", vehiclePartId)
			.Send((LogEventResponse response) => {
				if (response.HasErrors)
				{
					ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
					ConnectLoadingScreen.Instance.LoadingCompleted();

					if (callback != null)
						callback(false, null);

					return;
				}

				var parts_update = response.ScriptData.GetIntList("parts_update");
				int[] update_list = parts_update.ToArray();
				GameMain.Instance.Player.ResetAttachmentState(update_list);
				var vehicle_sell = response.ScriptData.GetInt("vehicle_sell").Value;
				GameMain.Instance.Player.RemoveVehicle(vehicle_sell);
				
				var items = response.ScriptData.GetGSDataList("items");
				for (int i = 0; i < items.Count; i++)
				{
					int itemId = items[i].GetInt("Id").Value;
					int amount = items[i].GetInt("Amount").Value;

                    // Metal and Gems totals are saved, and items are updated only when their ID is
                    // above 40000. Any other ID in the list is ignored.
                    if (itemId == (int)CurrencyType.Metal)
                    {
						GameMain.Instance.Player.SavePlayerMetal(amount);
                    }
					else if (itemId == (int)CurrencyType.Gems)
					{
						GameMain.Instance.Player.SavePlayerGems(amount);
                    }
					else if(itemId > 40000)
					{
						GameMain.Instance.Player.UpdatePlayeItems(itemId, amount);
					}
				}

				var rewards = response.ScriptData.GetGSDataList("rewardList");
				var rewardsData = new RewardData[rewards.Count];
				for (int i = 0; i < rewardsData.Length; i++)
				{
					rewardsData[i] = new RewardData(rewards[i].GetInt("Id").Value, rewards[i].GetInt("Amount").Value);

					// IDs below 1000 are logged as Metal unless they equal the Gems type, and
					// everything else is logged as Material.
					if (rewardsData[i].Id < 1000)
                    {
						string typeStr = "Metal";

						if (rewardsData[i].Id == (int)CurrencyType.Gems)
							typeStr = "Gems";

						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, typeStr, rewardsData[i].Amount, "Crafting", vehicleId.ToString());
					}
					else
						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Material", rewardsData[i].Amount, "Crafting", vehicleId.ToString());
				}

				if (callback != null)
					callback(true, rewardsData);
			});
	}
	#endregion

	#region Upgrade
	/// <summary>
	/// nextLv is not sent; it is only passed to AddUpgradeData together with the server's MechId,
	/// end time and part ID, so the caller must supply the correct next level.
	/// </summary>
	public void UpgradeMech(int PlayerPartId, int nextLv, Action<bool> callback)
	{
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest()
			.SetEventKey("UpgradeMech")
			.SetEventAttribute("PlayerPartId", PlayerPartId)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				ConnectLoadingScreen.Instance.LoadingCompleted();

				if(callback != null)
					callback(false);
				return;
			}

			var data = response.ScriptData;
			// Each missing field defaults to 0 or false instead of throwing.
			int MechId = data.GetInt("MechId") == null ? 0 : data.GetInt("MechId").Value;
			long endTime = data.GetLong("endTime") == null ? 0 : data.GetLong("endTime").Value;
			int playerPartId = data.GetInt("playerPartId") == null ? 0 : data.GetInt("playerPartId").Value;
			bool isFree = data.GetBoolean("freeInstant") == true ? true : false;

			GameAnalytics.NewDesignEvent("Upgrade:Vehicle:" + MechId);

			// "items" is optional here. When present, each entry holds a new total, and the
			// absolute change is logged as a sink labelled with the mech ID.
			var items = response.ScriptData.GetGSDataList("items");
            if (items != null)
            {
				for (int i = 0; i < items.Count; i++)
				{
					int itemId = items[i].GetInt("Id").Value;
					int amount = items[i].GetInt("Amount").Value;
					int outcome = 0;

					if (itemId == (int)CurrencyType.Metal)
					{
						outcome = Math.Abs(GameMain.Instance.Player.Metal - amount);
						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Metal", outcome, "Upgrade", MechId.ToString());
						GameMain.Instance.Player.SavePlayerMetal(amount);
					}
					else if (itemId == (int)CurrencyType.Gems)
					{
						outcome = Math.Abs(GameMain.Instance.Player.Gems - amount);
						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", outcome, "Upgrade", MechId.ToString());
						GameMain.Instance.Player.SavePlayerGems(amount);
					}
					else
					{
						outcome = Math.Abs(GameMain.Instance.Player.GetItemAmount(itemId) - amount);
						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Material", outcome, "Upgrade", MechId.ToString());
						GameMain.Instance.Player.UpdatePlayeItems(itemId, amount);
					}
				}
			}

			GameMain.Instance.Player.PlayerUpgrade.AddUpgradeData(MechId, playerPartId, nextLv, endTime, isFree);

			if (callback != null)
				callback(true);

			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
	}

	/// <summary>
	/// Finishes or speeds up a vehicle upgrade. On error it routes timeouts to ConnectionErrorMsg
	/// and shows any other error with a return to login. On success it may complete the
	/// UpgradeVehicle tutorial, logs any gems spent, and passes the new vehicle JSON to
	/// PlayerUpgrade.
	/// </summary>
	public void MechWorkDone(int playerPartId, bool speedUp = false)
	{
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest()
			.SetEventKey("MechWorkDone")
			.SetEventAttribute("PlayerPartId", playerPartId)
			.SetEventAttribute("speedUp", speedUp ? 1 : 0)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				if (response.Errors.GetString("error") == "timeout")
				{
					ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				}
				else
				{
					UIController.Instance.ModalView.ShowModal(response.Errors.JSON, () => { SceneManager.LoadScene("Exobot_Login"); });
				}

				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeVehicle))
            {
				TutorialProgress(null, true, TutorialChapter.UpgradeVehicle.ToString());
				int step = UIController.Instance.GetTutorialStep(TutorialChapter.UpgradeVehicle, "SpeedupVehicleBtn");
				GameAnalytics.NewDesignEvent("Tutorial:" + TutorialChapter.UpgradeVehicle.ToString() + ":" + step.ToString());
			}

			var json = response.ScriptData.GetGSData("mech").JSON;
			// Deserialized without TypeNameHandling settings; only DataId and JsonData are used,
			// and JsonData is passed on as a string.
			var mechData = JsonConvert.DeserializeObject<PlayerVehicle>(json);

			int? currency2 = response.ScriptData.GetInt("currency2");

			if (currency2 != null)
			{
				int consumeCurrency = Math.Abs(GameMain.Instance.Player.Gems - currency2.Value);
				GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", consumeCurrency, "SpeedUp", mechData.DataId.ToString());
				GameMain.Instance.Player.SavePlayerGems(currency2.Value);
			}

			GameMain.Instance.Player.PlayerUpgrade.UpgradeVehicle(playerPartId, mechData.JsonData);
			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
	}

	/// <summary>
	/// The error message is shown only when UIController exists, so a scene without it gets just
	/// the false callback. On success the match ID list replaces the player's.
	/// </summary>
	public void MatchNotification(Action<bool> success)
    {
		new LogEventRequest()
			.SetEventKey("MatchNotification")
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				if (UIController.Instance != null) 
				{
					ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				}
				
				if (success != null)
					success(false);

				return;
			}

			var matchArray = response.ScriptData.GetStringList("matchList").ToArray();
			GameMain.Instance.Player.UpdateMatchID(matchArray);

			if (success != null)
				success(true);
		});
	}
    #endregion

    #region Token
    /// <summary>
    /// forceRenew is sent as 1 or 0. On success the current tokens are saved, the refill counter
    /// and the remaining-token display are updated, and ChestPrice is passed to the callback.
    /// </summary>
    public void PlayerTokenInfo(bool forceRenew, Action<bool, int> callback = null)
    {
		new LogEventRequest().SetEventKey("PlayerTokenInfo")
			.SetEventAttribute("forceRenew", forceRenew ? 1 : 0)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));

				if (callback != null)
					callback(false, 0);

				return;
			}

			TokenInfo info = JsonConvert.DeserializeObject<TokenInfo>(response.ScriptData.GetGSData("TokenInfo").JSON);
			GameMain.Instance.Player.SavePlayerToken(info.CurrentTokens);
			AddTokensCounter.Instance.SetCounter(info.RemainTime);
			UIController.Instance.LobbyManager.RemainTokenReward.SetRemainToken(info.RemainTokens);

			if (callback != null)
				callback(true, info.ChestPrice);
		});
    }

	/// <summary>
	/// Buys a token box. On error the callback is not invoked; only the message and loading screen
	/// are handled. On success it updates tokens, balance, new parts and reward analytics, then
	/// gives the rewards array to the callback, or null when "rewardList" is absent.
	/// </summary>
	public void PurchaseTokenBox(Action<RewardData[]> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("PurchaseCombatBox")
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				ConnectLoadingScreen.Instance.LoadingCompleted();

				return;
			}

			TokenInfo info = JsonConvert.DeserializeObject<TokenInfo>(response.ScriptData.GetGSData("TokenInfo").JSON);
			// Token spend is the absolute difference between the stored and returned counts, for
			// example 10 before and 4 after gives 6, and is logged before the new count is saved.
			int consumeTotal = Math.Abs(GameMain.Instance.Player.Token - info.CurrentTokens);
			GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Token", consumeTotal, "Reward", "TokenBox");
			GameMain.Instance.Player.SavePlayerToken(info.CurrentTokens);
			AddTokensCounter.Instance.SetCounter(info.RemainTime);
			UIController.Instance.LobbyManager.RemainTokenReward.SetRemainToken(info.RemainTokens);

			//update balance
			var balance = response.ScriptData.GetGSData("balance");
			int metal = balance.GetInt("Metal").Value;
			int gems = balance.GetInt("Gems").Value;
			GameMain.Instance.Player.UpdatePlayerBalance(metal, gems);


			//add mech part
			var rewardParts = response.ScriptData.GetGSDataList("newParts");
            if (rewardParts != null)
            {
				var settings = new JsonSerializerSettings
				{
					TypeNameHandling = TypeNameHandling.Auto
				};
				var attachments = new EquippableAttachment[rewardParts.Count];

				for (int i = 0; i < rewardParts.Count; i++)
				{
					var temp = JsonConvert.DeserializeObject<IxsaNia.PlayerAttachment>(rewardParts[i].JSON, settings);
					attachments[i] = AttachmentFactory.CreateAttachment(temp);
				}

				GameMain.Instance.Player.AddAttachments(attachments);
			}

			//get reward info
			var rewards = response.ScriptData.GetGSDataList("rewardList");
			RewardData[] rewardsData = null;
			string matName = "";
			if (rewards != null)
			{
				rewardsData = new RewardData[rewards.Count];
				for (int i = 0; i < rewardsData.Length; i++)
				{
					var Id = rewards[i].GetInt("Id").Value;
					var Amount = rewards[i].GetInt("Amount").Value;
					rewardsData[i] = new RewardData(Id, Amount);
					// Reward IDs below 1000 are logged as Metal, Gems or Token. IDs above 40000
					// are logged as Material. IDs from 1000 to 40000 are still returned but not
					// logged.
					if (Id < 1000)
					{
						matName = "Metal";
						if (rewardsData[i].Id == (int)CurrencyType.Gems)
						{
							matName = "Gems";
						}
						else if (rewardsData[i].Id == (int)CurrencyType.Token)
						{
							matName = "Token";
						}
						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, matName, Amount, "Reward", "TokenBox");
					}
					else if (Id > 40000)
					{
						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Material", Amount, "Reward", "TokenBox");
					}
				}
			}

			if (callback != null)
				callback(rewardsData);

			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
	}

	/// <summary>
	/// The callback takes success, waiting, the combat result, the rewards and the token info.
	/// Errors report success as false; when no UIController exists, the error JSON and error code
	/// are packed into the CombatResult so the caller can show them. A "waiting" value of 1 returns
	/// early as success with waiting true and nothing else filled in.
	/// </summary>
	public void EndBattleResult(string matchId, Action<bool, bool, CombatResult, RewardData[], TokenInfo> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("EndBattleResult")
			.SetEventAttribute("matchId", matchId)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				if (UIController.Instance != null)
				{
					ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));

					if (callback != null)
						callback(false, false, null, null, new TokenInfo());
				}
				else if (callback != null)
					callback(false, false, new CombatResult(response.Errors.JSON, response.Errors.GetString("error")), null, new TokenInfo());

				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			var waiting = response.ScriptData.GetInt("waiting");

			if(waiting != null && waiting.Value == 1)
            {
                if (callback != null)
                    callback(true, true, null, null, new TokenInfo());

                ConnectLoadingScreen.Instance.LoadingCompleted();
                return;
            }

			var rewards = response.ScriptData.GetGSDataList("rewardList");
			RewardData[] rewardsData = null;

			if (rewards != null)
			{
				rewardsData = new RewardData[rewards.Count];
				for (int i = 0; i < rewardsData.Length; i++)
				{
					rewardsData[i] = new RewardData(rewards[i].GetInt("Id").Value, rewards[i].GetInt("Amount").Value);
				}
			}

			var balance = response.ScriptData.GetGSData("balance");
            // Without "balance", only the server "status" string is logged and the local balance
            // is left unchanged.
            if (balance == null)
            {
				string txt = response.ScriptData.GetString("status");
				UnityEngine.Debug.Log("status: " + txt);
			}
            else
            {
				int metal = balance.GetInt("Metal").Value;
				int gems = balance.GetInt("Gems").Value;
				GameMain.Instance.Player.UpdatePlayerBalance(metal, gems);
			}

			var items = response.ScriptData.GetGSDataList("items");
			if (items != null)
			{
				for (int i = 0; i < items.Count; i++)
				{
					int itemId = items[i].GetInt("Id").Value;
					int amount = items[i].GetInt("Amount").Value;
					
					GameMain.Instance.Player.UpdatePlayeItems(itemId, amount);
				}
			}

			var playerMatchInfos = response.ScriptData.GetStringList("matchList");
			if (playerMatchInfos != null)
			{
				GameMain.Instance.Player.UpdateMatchID(playerMatchInfos.ToArray());
			}

			// "playerInfo" must be present, since it is read without a null check. "levelUp" is
			// optional, and its presence alone sets IsLevelUp.
			var playerInfo = response.ScriptData.GetGSData("playerInfo");
			var levelUp = response.ScriptData.GetGSData("levelUp");
			bool isLevelUp = levelUp == null ? false : true;

			int exp = playerInfo.GetInt("expCurrent") == null ? 0 : playerInfo.GetInt("expCurrent").Value;
			int expNext = playerInfo.GetInt("expNext") == null ? 0 : playerInfo.GetInt("expNext").Value;
			int level = playerInfo.GetInt("level") == null ? 0 : playerInfo.GetInt("level").Value;
			int rankPoint = playerInfo.GetInt("RankPoints") == null ? 0 : playerInfo.GetInt("RankPoints").Value;
			int leagueLevel = playerInfo.GetInt("league") == null ? 0 : playerInfo.GetInt("league").Value;

			CombatResult combatResult = new CombatResult();

			int? matchResult = response.ScriptData.GetInt("matchResult");
			if (matchResult != null)
            {
				// Any positive matchResult counts as a win, for example 1. Zero, a negative value
				// or a missing value counts as a loss.
				combatResult.IsVictory = matchResult.Value > 0 ? true : false;
			}
            else
            {
				combatResult.IsVictory = false;
			}

			combatResult.PlayerInfo = new CombatResultPlayerInfo(exp, expNext, level, rankPoint, leagueLevel);
			combatResult.IsLevelUp = isLevelUp;

			// PlayerInfo holds the values after the match; on level-up the values from before the
			// match are kept separately from the "old_" fields, so the UI can show both.
			if (isLevelUp)
			{
				exp = levelUp.GetInt("old_curr").Value;
				expNext = levelUp.GetInt("old_next").Value;
				level = levelUp.GetInt("old_level").Value;
				combatResult.OldLevelState = new CombatResultOldState(exp, expNext, level);
			}

			// "myTeam" and "enemyTeam" are read without null checks, and each stat missing from an
			// entry becomes 0.
			var myTeam = response.ScriptData.GetGSDataList("myTeam");
			combatResult.AlliancePlayerStats = new PlayerStat[myTeam.Count];
			
			for (int i = 0; i < myTeam.Count; i++)
			{

				combatResult.AlliancePlayerStats[i].Name = myTeam[i].GetString("Name");
				combatResult.AlliancePlayerStats[i].PlayerId = myTeam[i].GetInt("PlayerId") == null ? 0 : myTeam[i].GetInt("PlayerId").Value;
				combatResult.AlliancePlayerStats[i].Kill = myTeam[i].GetInt("Kill") == null ? 0 : myTeam[i].GetInt("Kill").Value;
				combatResult.AlliancePlayerStats[i].Damage = myTeam[i].GetInt("Damage") == null ? 0 : myTeam[i].GetInt("Damage").Value;
				combatResult.AlliancePlayerStats[i].Beacon = myTeam[i].GetInt("Beacon") == null ? 0 : myTeam[i].GetInt("Beacon").Value;
				combatResult.AlliancePlayerStats[i].Bonus = myTeam[i].GetInt("Bonus") == null ? 0 : myTeam[i].GetInt("Bonus").Value;
			}

			var enemyTeam = response.ScriptData.GetGSDataList("enemyTeam");
			combatResult.EnemyPlayerStats = new PlayerStat[enemyTeam.Count];
			for (int i = 0; i < enemyTeam.Count; i++)
			{
				combatResult.EnemyPlayerStats[i].Name = enemyTeam[i].GetString("Name");
				combatResult.EnemyPlayerStats[i].PlayerId = enemyTeam[i].GetInt("PlayerId") == null ? 0 : enemyTeam[i].GetInt("PlayerId").Value;
				combatResult.EnemyPlayerStats[i].Kill = enemyTeam[i].GetInt("Kill") == null ? 0 : enemyTeam[i].GetInt("Kill").Value;
				combatResult.EnemyPlayerStats[i].Damage = enemyTeam[i].GetInt("Damage") == null ? 0 : enemyTeam[i].GetInt("Damage").Value;
				combatResult.EnemyPlayerStats[i].Beacon = enemyTeam[i].GetInt("Beacon") == null ? 0 : enemyTeam[i].GetInt("Beacon").Value;
				combatResult.EnemyPlayerStats[i].Bonus = enemyTeam[i].GetInt("Bonus") == null ? 0 : enemyTeam[i].GetInt("Bonus").Value;
			}

			// "TokenInfo" is also required, because its JSON is read directly.
			TokenInfo info = JsonConvert.DeserializeObject<TokenInfo>(response.ScriptData.GetGSData("TokenInfo").JSON);

			if (callback != null)
				callback(true, false, combatResult, rewardsData, info);

			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
    }
	#endregion

	#region Rewards
	/// <summary>
	/// "balance", "TokenInfo.CurrentTokens" and "reward_level" are all required. The callback
	/// receives null rewards when "rewardList" is absent, and no analytics events are sent.
	/// </summary>
	public void ReceiveLevelUpReward(Action<bool, RewardData[]> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("LevelUpReward").Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				ConnectLoadingScreen.Instance.LoadingCompleted();

				if (callback != null)
					callback(false, null);

				return;
			}

			//Currency
			var balance = response.ScriptData.GetGSData("balance");
			int metal = balance.GetInt("Metal").Value;
			int gems = balance.GetInt("Gems").Value;
			GameMain.Instance.Player.UpdatePlayerBalance(metal, gems);

			//Tokens
			int tokens = response.ScriptData.GetGSData("TokenInfo").GetInt("CurrentTokens").Value;
			GameMain.Instance.Player.SavePlayerToken(tokens);

			//Level
			int level = response.ScriptData.GetInt("reward_level").Value;

			GameMain.Instance.Player.UpdateRewardLevel(level);

			var rewards = response.ScriptData.GetGSDataList("rewardList");
			RewardData[] rewardsData = null;

			if (rewards != null)
			{
				rewardsData = new RewardData[rewards.Count];
				for (int i = 0; i < rewardsData.Length; i++)
					rewardsData[i] = new RewardData(rewards[i].GetInt("Id").Value, rewards[i].GetInt("Amount").Value);
			}

			if (callback != null)
				callback(true, rewardsData);

			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
	}

	/// <summary>
	/// Mirrors ReceiveLevelUpReward, but updates the league from "reward_league" and logs only Gems
	/// and Metal rewards as analytics sources.
	/// </summary>
	public void ReceiveLeagueUpReward(Action<bool, RewardData[]> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("RankUpReward").Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				ConnectLoadingScreen.Instance.LoadingCompleted();

				if (callback != null)
					callback(false, null);

				return;
			}

			//Currency
			var balance = response.ScriptData.GetGSData("balance");
			int metal = balance.GetInt("Metal").Value;
			int gems = balance.GetInt("Gems").Value;
			GameMain.Instance.Player.UpdatePlayerBalance(metal, gems);

			//League Level
			int league = response.ScriptData.GetInt("reward_league").Value;
			GameMain.Instance.Player.UpdateLeague(league);


			var rewards = response.ScriptData.GetGSDataList("rewardList");
			RewardData[] rewardsData = null;

			if (rewards != null)
			{
				rewardsData = new RewardData[rewards.Count];
				for (int i = 0; i < rewardsData.Length; i++)
				{
					rewardsData[i] = new RewardData(rewards[i].GetInt("Id").Value, rewards[i].GetInt("Amount").Value);

					if(rewardsData[i].Id == (int)CurrencyType.Gems)
                    {
						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", rewardsData[i].Amount, "Reward", "LeagueUp");
					}
					else if (rewardsData[i].Id == (int)CurrencyType.Metal)
					{
						GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Metal", rewardsData[i].Amount, "Reward", "LeagueUp");
					}
				}
			}

			if (callback != null)
				callback(true, rewardsData);

			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
    }
	#endregion


	#region IAP
	/// <summary>
	/// "available" must be present on success. On error the callback simply receives false, the
	/// same value as an unavailable product.
	/// </summary>
	public void CheckProductState(string productId, Action<bool> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("ChkShopItemAvailable")
			.SetEventAttribute("productId", productId)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));

				if (callback != null)
					callback(false);

				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			bool available = response.ScriptData.GetBoolean("available").Value;

			if (callback != null)
				callback(available);
			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
	}

	/// <summary>
	/// The parsed shop items go to IAPController; the callback learns only whether the request
	/// succeeded.
	/// </summary>
	public void GetShopList(Action<bool> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("GetShopList")
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				
				if (callback != null)
					callback(false);

				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			var shopJsons = response.ScriptData.GetGSDataList("list");
			ShopItem[] shopItems = new ShopItem[shopJsons.Count];
			for (int i = 0; i < shopItems.Length; i++)
				shopItems[i] = JsonConvert.DeserializeObject<ShopItem>(shopJsons[i].JSON);

			IAPController.Instance.UpdateShopItems(shopItems);

			if (callback != null)
				callback(true);
			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
    }

	/// <summary>
	/// Each "newsList" entry is deserialized into a News object; the list is required on success.
	/// </summary>
	public void GetNewsList(Action<bool, News[]> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("GetNews")
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				if (callback != null)
					callback(false, null);

				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			var newsList = new List<News>();
			var newsJsons = response.ScriptData.GetGSDataList("newsList");

			for (int i = 0; i < newsJsons.Count; i++)
			{
				News item = JsonConvert.DeserializeObject<News>(newsJsons[i].JSON);
				newsList.Add(item);
			}

			if (callback != null)
				callback(true, newsList.ToArray());
			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
    }

	/// <summary>
	/// The request carries the store type and both receipt parts. productId and gsData are used
	/// only for analytics. The business event is logged before the balance is updated.
	/// </summary>
	public void BuyGems(string productId, string storeType, string receiptInfo1, string receiptInfo2, GA_PurchaseData gsData, Action<bool> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("BuyStorePorduct")
			.SetEventAttribute("storeType", storeType)
			.SetEventAttribute("receiptInfo1", receiptInfo1)
			.SetEventAttribute("receiptInfo2", receiptInfo2)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				if (callback != null)
					callback(false);

				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			GameAnalytics.NewBusinessEventGooglePlay(gsData.Currency, gsData.Amount, gsData.ItemType, gsData.ItemId, gsData.CartType, gsData.Receipt, gsData.Signature);

			var balance = response.ScriptData.GetGSData("balance");
			int metal = balance.GetInt("Metal").Value;
			int gems = balance.GetInt("Gems").Value;

			// Signed, not absolute: 100 gems before and 600 returned logs 500, and it must be read
			// before UpdatePlayerBalance overwrites the old total.
			int increaseTotal = gems - GameMain.Instance.Player.Gems;
			GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", increaseTotal, "Shop", productId);

			GameMain.Instance.Player.UpdatePlayerBalance(metal, gems);


			if (callback != null)
				callback(true);
			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
    }

	public void PurchaseMetal(string productId, Action<bool> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("PurchaseMetal")
			.SetEventAttribute("productId", productId)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				
				if (callback != null)
					callback(false);

				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			var balance = response.ScriptData.GetGSData("balance");
			int metal = balance.GetInt("Metal").Value;
			int gems = balance.GetInt("Gems").Value;

			// Gems spent are the absolute change and metal gained is the signed change, for
			// example gems 300 to 200 gives 100 spent and metal 50 to 550 gives 500 gained.
			int gemsOutUp = Math.Abs(GameMain.Instance.Player.Gems - gems);
			GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", gemsOutUp, "Shop", productId);

			int metalInUp = metal - GameMain.Instance.Player.Metal;
			GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Metal", metalInUp, "Shop", productId);

			GameMain.Instance.Player.UpdatePlayerBalance(metal, gems);


			if (callback != null)
				callback(true);
			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
	}
	#endregion

	#region Leaderboard
	/// <summary>
	/// Only the board type is sent. Each entry needs "rank" and "rankPoints", or .Value throws.
	/// District and the player's own rank pass through as nullable values, and errors send three
	/// nulls.
	/// </summary>
	public void GetLeaderboardList(LeaderboardType type, string leagueName, Action<LeaderboardInfo[], int?, int?> callback)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("GetLeaderBoard")
			.SetEventAttribute("boardType", (int)type)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));
				if (callback != null)
					callback(null, null, null);

				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			var dataList = new List<LeaderboardInfo>();
			var dataJsons = response.ScriptData.GetGSDataList("data");

			if (dataJsons != null)
			{
				for (int i = 0; i < dataJsons.Count; i++)
				{
					string userId = dataJsons[i].GetString("userId");
					string userName = dataJsons[i].GetString("userName");
					int? rank = dataJsons[i].GetInt("rank");
					int? point = dataJsons[i].GetInt("rankPoints");

					var item = new LeaderboardInfo(userId, rank.Value, userName, point.Value);
					dataList.Add(item);
				}
			}

			int? district = response.ScriptData.GetInt("district");
			int? myRank = response.ScriptData.GetInt("myRank");

			if (callback != null)
				callback(dataList.ToArray(), district, myRank);

			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
    }

    /// <summary>
    /// Builds a profile for another player and opens the profile screen with it. UserId and
    /// PlayerId both come from "userKey", as a string and as an int, and RankPoint comes from
    /// ScriptData rather than Currencies. Mechs are converted by GSDataUtil.
    /// </summary>
    public void GetOtherPlayerInfo(string userId)
    {
		ConnectLoadingScreen.Instance.LoadingRequest();

		new LogEventRequest().SetEventKey("GetPlayerProfile")
			.SetEventAttribute("userId", userId)
			.Send((response) =>
		{
			if (response.HasErrors)
			{
				ConnectionErrorMsg(response.Errors.JSON, response.Errors.GetString("error"));

				ConnectLoadingScreen.Instance.LoadingCompleted();
				return;
			}

			PlayerInfoData data = new PlayerInfoData();
			data.DisplayName = response.ScriptData.GetString("name");
			data.UserId = response.ScriptData.GetString("userKey");
			data.PlayerId = response.ScriptData.GetInt("userKey");
			data.AllianceName = response.ScriptData.GetString("alliance");
			data.Level = response.ScriptData.GetInt("level");
			data.MaxExp = response.ScriptData.GetInt("expNext");
			data.CurrentExp = response.ScriptData.GetInt("expCurrent");
			data.RankPoint = response.ScriptData.GetInt("rankPoints");
			data.Wins = response.ScriptData.GetInt("wins");
			data.MaxStreak = response.ScriptData.GetInt("maxChainKills");
			data.MaxDamage = response.ScriptData.GetInt("maxDmg");
			data.MaxKills = response.ScriptData.GetInt("maxKills");
			data.Avg_Damage = response.ScriptData.GetInt("avgDmg");
			data.League = response.ScriptData.GetInt("league");

			var settings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto
			};

			PlayerMech[] mechs = GSDataUtil.ConvertPlayerMechData(response.ScriptData, settings);

			data.Mechs = mechs;

			UIController.Instance.OpenScreen(UIController.Instance.PlayerProfileView, data);

			ConnectLoadingScreen.Instance.LoadingCompleted();
		});
    }
    #endregion

    #region Tutorial

    /// <summary>
    /// Sends action 1 when setTutorialList is true, otherwise 0, along with the chapter and step
    /// count. The callback runs on error too, so login and other chains continue. On success the
    /// server's list replaces the local tutorial data before any completion handling.
    /// </summary>
    public void TutorialProgress(Action callback, bool setTutorialList = false, string tutorialName = null, int steps = 99)
    {
        int action = setTutorialList ? 1 : 0;

        new LogEventRequest()
            .SetEventKey("PlayerTutorial")
            .SetEventAttribute("action", action)
            .SetEventAttribute("chapter", tutorialName)
            .SetEventAttribute("steps", steps)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    if (callback != null)
                        callback();

                    Debug.LogError(response.Errors.JSON);
                    return;
                }

                var tutorials = response.ScriptData.GetGSDataList("tutorials");
                // "tutorials" is required on success, and each entry must carry "level" and
                // "steps".
                TutorialData[] tutorialDatas = new TutorialData[tutorials.Count];
                for (int i = 0; i < tutorials.Count; i++)
                {
                    tutorialDatas[i] = new TutorialData(tutorials[i].GetInt("level").Value, 
                        tutorials[i].GetString("chapter"), tutorials[i].GetInt("steps").Value);
                }


                GameMain.Instance.Player.Tutorial.SetupTutorial(tutorialDatas);

                // Steps of 99 together with a chapter name is treated as that chapter's
                // completion. Calls from CheckPlayerTutorial pass no chapter and skip this branch.
                if (steps == 99 && !string.IsNullOrEmpty(tutorialName))
                {
                    // close TutorialController

                    if (TutorialController.Instance != null)
                    {
                        TutorialController.Instance.Close();
                    }

					if (UIController.Instance != null)
					{
						UIController.Instance.CallTutorialTrigger(false);
					}
					
					GameAnalytics.NewDesignEvent("Tutorial:Completed:" + tutorialName);
				}
                if (callback != null)
                    callback();
            });
    }

    #endregion

    /// <summary>
    /// Localizes the server error JSON and shows it in the modal view, so UIController.Instance
    /// must exist. Only the "timeout" code makes closing the modal load the login scene.
    /// </summary>
    public void ConnectionErrorMsg(string json, string error)
    {
        string txt = ServerErrorLocalization.GetLocalization(json);

        if (error == "timeout")
        {
            UIController.Instance.ModalView.ShowModal(txt, () => { SceneManager.LoadScene("Exobot_Login"); });
        }
        else
        {
            UIController.Instance.ModalView.ShowModal(txt, null);
        }
    }

    #region Serialize and Deserialize GSData
    /// <summary>
    /// Writes the object's runtime type name under "type" so GSDataToObject can recreate it. It
    /// then walks the public fields, skipping [NonSerialized] ones and null values. Branches are
    /// tried in order: primitives, string/int/float lists or arrays, DateTime, other non-generic
    /// non-array classes by recursion, then remaining lists or arrays element by element. Value
    /// types such as long or enums match no branch and are not written.
    /// </summary>
    public static GSRequestData ObjectToGSData(object obj)
	{
		GSRequestData data = new GSRequestData();
		data.AddString("type", obj.GetType().ToString());

		FieldInfo[] varilable = obj.GetType().GetFields();
		foreach (var tempInfo in varilable)
		{
			if (tempInfo.IsNotSerialized) continue;
			if (tempInfo.GetValue(obj) == null) continue;

			if (tempInfo.FieldType == typeof(string))
			{
				data.AddString(tempInfo.Name, tempInfo.GetValue(obj).ToString());
			}
			else if (tempInfo.FieldType == typeof(bool))
			{
				data.AddBoolean(tempInfo.Name, bool.Parse(tempInfo.GetValue(obj).ToString()));
			}
			else if (tempInfo.FieldType == typeof(int))
			{
				data.AddNumber(tempInfo.Name, Convert.ToInt32(tempInfo.GetValue(obj)));
			}
			else if (tempInfo.FieldType == typeof(float) || tempInfo.GetValue(obj) is double)
			{
				data.AddNumber(tempInfo.Name, double.Parse(tempInfo.GetValue(obj).ToString()));
			}
			else if (tempInfo.FieldType == typeof(List<string>) || tempInfo.GetValue(obj).GetType() == typeof(string[]))
			{
				data.AddStringList(tempInfo.Name, tempInfo.FieldType == typeof(List<string>) ? tempInfo.GetValue(obj) as List<string> : new List<string>(tempInfo.GetValue(obj) as string[]));
			}
			else if (tempInfo.FieldType == typeof(List<int>) || tempInfo.GetValue(obj).GetType() == typeof(int[]))
			{
				data.AddNumberList(tempInfo.Name, tempInfo.FieldType == typeof(List<int>) ? tempInfo.GetValue(obj) as List<int> : new List<int>(tempInfo.GetValue(obj) as int[]));
			}
			else if (tempInfo.FieldType == typeof(List<float>) || tempInfo.GetValue(obj).GetType() == typeof(float[]))
			{
				data.AddNumberList(tempInfo.Name, tempInfo.FieldType == typeof(List<float>) ?
					tempInfo.GetValue(obj) as List<float> : new List<float>(tempInfo.GetValue(obj) as float[]));
			}
			else if (tempInfo.FieldType == typeof(DateTime))
			{
				data.AddDate(tempInfo.Name, (DateTime)tempInfo.GetValue(obj));
			}
			else if (tempInfo.FieldType.IsClass && !tempInfo.FieldType.IsGenericType && !tempInfo.FieldType.IsArray) //custom class
			{
				// Nested objects are written recursively with their own "type" entry. A null
				// nested value never reaches here because of the null check at the top of the
				// loop.
				data.AddObject(tempInfo.Name, ObjectToGSData(tempInfo.GetValue(obj)));
			}
			else if ((tempInfo.FieldType.IsGenericType && tempInfo.FieldType.GetGenericTypeDefinition() == typeof(List<>))
				|| tempInfo.FieldType.IsArray)
			{
				// Each element of a list or array becomes its own GSData object, so elements must
				// themselves be classes this method can walk.
				List<GSData> gsdata = new List<GSData>();
				var temp = tempInfo.GetValue(obj) as System.Collections.IList;
				foreach (var t in temp)
				{
					gsdata.Add(ObjectToGSData(t));
				}
				data.AddObjectList(tempInfo.Name, gsdata);
			}
		}

		Debug.LogWarning(data.JSON);
		return data;
	}

	/// <summary>
	/// Reverses ObjectToGSData. It creates an instance of the recorded type, which needs a public
	/// parameterless constructor, then fills its public fields by the same type rules. Nested
	/// objects, lists and arrays are decoded recursively.
	/// </summary>
	public static object GSDataToObject(GSData gsData)
	{
		// Type.GetType with a name that is not assembly-qualified finds only types in the calling
		// assembly or mscorlib. Otherwise it returns null and CreateInstance throws.
		var varType = Type.GetType(gsData.GetString("type"));
		var obj = Activator.CreateInstance(varType);

		FieldInfo[] varilable = varType.GetFields();
		foreach (var tempInfo in varilable)
		{
			if (tempInfo.IsNotSerialized) continue;

			if (tempInfo.FieldType == typeof(string))
			{
				tempInfo.SetValue(obj, gsData.GetString(tempInfo.Name));
			}
			else if (tempInfo.FieldType == typeof(int))
			{
				tempInfo.SetValue(obj, (int)gsData.GetNumber(tempInfo.Name));
			}
			else if (tempInfo.FieldType == typeof(float))
			{
				tempInfo.SetValue(obj, (float)gsData.GetFloat(tempInfo.Name));
			}
			else if (tempInfo.FieldType == typeof(bool))
			{
				tempInfo.SetValue(obj, gsData.GetBoolean(tempInfo.Name));
			}
			else if (tempInfo.FieldType == typeof(DateTime))
			{
				tempInfo.SetValue(obj, gsData.GetDate(tempInfo.Name));
			}
			else if (tempInfo.FieldType == typeof(List<string>) || tempInfo.FieldType == typeof(string[]))
			{
				tempInfo.SetValue(obj, tempInfo.FieldType == typeof(List<string>) ?
					 (object)gsData.GetStringList(tempInfo.Name) : (object)gsData.GetStringList(tempInfo.Name).ToArray());
			}
			else if (tempInfo.FieldType == typeof(List<int>) || tempInfo.FieldType == typeof(int[]))
			{
				tempInfo.SetValue(obj, tempInfo.FieldType == typeof(List<int>) ?
					 (object)gsData.GetIntList(tempInfo.Name) : (object)gsData.GetIntList(tempInfo.Name).ToArray());
			}
			else if (tempInfo.FieldType == typeof(List<float>) || tempInfo.FieldType == typeof(float[]))
			{
					tempInfo.SetValue(obj, tempInfo.FieldType == typeof(List<float>) ?
						(object)gsData.GetFloatList(tempInfo.Name) : (object)gsData.GetFloatList(tempInfo.Name).ToArray());
			}
			else if (tempInfo.FieldType.IsClass && !tempInfo.FieldType.IsGenericType && !tempInfo.FieldType.IsArray)//custom class
			{
				tempInfo.SetValue(obj, GSDataToObject(gsData.GetGSData(tempInfo.Name)));
			}
			else if (!tempInfo.FieldType.IsArray && typeof(System.Collections.IList).IsAssignableFrom(tempInfo.FieldType))
			{
				// The list field's own type is instantiated, so it must have a parameterless
				// constructor; decoded elements are added in their stored order.
				System.Collections.IList temp = Activator.CreateInstance(tempInfo.FieldType) as System.Collections.IList;
				foreach (var data in gsData.GetGSDataList(tempInfo.Name))
				{
					var o = GSDataToObject(data);
					temp.Add(o);
				}
				tempInfo.SetValue(obj, temp);
			}
			else if (tempInfo.FieldType.IsArray)
			{
				List<GSData> gsdata = gsData.GetGSDataList(tempInfo.Name);
				Array temp = Array.CreateInstance(tempInfo.FieldType.GetElementType(), gsdata.Count);
				object[] to = new object[gsdata.Count];
				for (int i = 0; i < gsdata.Count; i++)
				{
					to[i] = GSDataToObject(gsdata[i]);
				}
				// Array.Copy casts each decoded object into the typed array, so an element of the
				// wrong type throws here.
				Array.Copy(to, temp, to.Length);
				tempInfo.SetValue(obj, temp);
			}
		}
		return obj;
	}
	#endregion


	#region Tutorial Matches

	/// <summary>
	/// Debug builds use direct matchmaking with the "RankedMatch" short code, skill 0 and the
	/// "DevTest" group. Other builds send the region as a ranked-match event and ignore its
	/// response.
	/// </summary>
	public void MatchRequest(string region) 
	{
		var matchRequest = new MatchmakingRequest();
		if (UnityEngine.Debug.isDebugBuild)
		{
			matchRequest.SetMatchShortCode("RankedMatch");
			matchRequest.SetSkill(0);
			matchRequest.SetMatchGroup("DevTest");
			matchRequest.Send(OnMatchmakingSuccess, OnMatchmakingError);
		}
		else
        {
			new LogEventRequest()
			.SetEventKey("RankedMatchRequest")
			.SetEventAttribute("region", region)
			.Send((LogEventResponse response) => 
			{ 
			});
		}
	}

	public void OnMatchmakingSuccess(MatchmakingResponse response)
    {
		Debug.Log("OnMatchmakingSuccess");
	}

	public void OnMatchmakingError(MatchmakingResponse response)
    {
		Debug.Log(response.JSONString);
	}

    #endregion

    #region BattleResult
    /// <summary>
    /// Sends a pending battle update first, when a score controller exists, and then the cancel
    /// event; the cancel response is only logged.
    /// </summary>
    public void CancelRankedMatch()
    {
        if (TeamBattleScoreControl.Instance != null)
			TeamBattleScoreControl.Instance.SendBattleRequestToServer(ResultUpdateType.Update);

		new LogEventRequest()
			.SetEventKey("CancelRankedMatch")
			.Send((LogEventResponse response) => { Debug.Log(response.JSONString); });
	}

	/// <summary>
	/// Sends the match summary: team mech counts and scores, every player record serialized to one
	/// JSON string, and the update stage as its int value. Errors are only logged, and nothing is
	/// reported back to the caller.
	/// </summary>
	public void SendBattleResult(BattleResult resultRequest, Dictionary<string, PlayerRecordGSData> playerRecords, ResultUpdateType updateType)
	{
		new LogEventRequest()
			.SetEventKey("MatchSumUp")
					.SetEventAttribute("matchId", resultRequest.MatchId)
					.SetEventAttribute("team0_mechs", resultRequest.Team0Mechs)
					.SetEventAttribute("team0_hp", resultRequest.Team0Score)
					.SetEventAttribute("team1_mechs", resultRequest.Team1Mechs)
					.SetEventAttribute("team1_hp", resultRequest.Team1Score)
					.SetEventAttribute("matchDetail", JsonConvert.SerializeObject(playerRecords))
					.SetEventAttribute("stage", (int)updateType)
					.Send((LogEventResponse response) => {
						if (response.HasErrors)
						{
							Debug.LogError(response.Errors.JSON);
							return;
						}
					});
	}
    #endregion
}
