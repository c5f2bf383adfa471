/*
 * Holds the signed-in player's client-side state: currencies, level and rank stats, owned vehicles
 * keyed by PlayerPartId, inventory attachments, items, the battle lineup, and helper objects for
 * tutorial and upgrade progress. SetupPlayerInfo fills most of it from a PlayerInfoData and must
 * run before anything reads Mechs, PlayerUpgrade or Tutorial; the inventory, item and battle-id
 * setters load the rest. Mutators replace arrays or dictionary entries, and several push the new
 * values to UIController's top bar or modal views. CheckRecommendUpgradePart is a coroutine that
 * scans the lineup, its equipped attachments and idle inventory to choose one part to suggest
 * upgrading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mech.Data;
using IxsaNia;
using UnityEngine;

/// <summary> Player Data - 玩家資料 </summary>
public class Player
{
    public string LeagueCode;
    public EquippableAttachment[] InventoryParts //玩家背包配件
    {
        get;
        private set;
    }
    public PlayerUpgrade PlayerUpgrade //玩家升級
    {
        get;
        private set;
    }
    public RecommendUpgradePart RecommendUpgrade //最推薦的升級零件
    {
        get;
        private set;
    }
    public Item[] Items //玩家使用的道具
    {
        get;
        private set;
    }
    public string PlayerName //玩家名稱
    {
        get;
        private set;
    }
    public int Metal //玩家金屬數量
    {
        get;
        private set;
    }
    public int Gems //玩家鑽石數量
    {
        get;
        private set;
    }
    public int Token //玩家代幣數量
    {
        get;
        private set;
    }
    public int PlayerId //玩家 Player ID，非雲端帳號 ID
    {
        get;
        private set;
    }
    public string UserId //玩家的雲端帳號 ID
    {
        get;
        private set;
    }
    public string AllianceName //玩家聯盟名稱
    {
        get;
        private set;
    }
    public int Level //玩家等級
    {
        get;
        private set;
    }
    public int MaxExp //該等級最大經驗
    {
        get;
        private set;
    }
    public int CurrentExp //玩家當前經驗
    {
        get;
        private set;
    }
    public int RankPoint //玩家排位積分
    {
        get;
        private set;
    }
    public int Wins //玩家勝場
    {
        get;
        private set;
    }
    public int MaxStreak //玩家最高連勝場次
    {
        get;
        private set;
    }
    public int MaxDamage //玩家最大傷害數值
    {
        get;
        private set;
    }
    public int MaxKills //玩家最大擊殺數
    {
        get;
        private set;
    }
    public int Avg_Damage //玩家平均傷害
    {
        get;
        private set;
    }
    public int League //玩家所屬聯盟
    {
        get;
        private set;
    }
    public int RewardLeague //玩家應獲得的聯盟獎勵
    {
        get;
        private set;
    }
    /// <summary>
    /// Level threshold that CheckLevelUp compares against; it defaults to 99 when the server sends
    /// none.
    /// </summary>
    public int RewardLevel
    {
        get;
        private set;
    }
    public int[] BattleIds //玩家出戰單位
    {
        get;
        private set;
    }
    public Dictionary<int, PlayerMech> Mechs //玩家擁有的載具
    {
        get;
        private set;
    }
    public BattleSlotPrice BattleSlotPrice //玩家開啟出戰席的金額
    {
        get;
        private set;
    }
    public Tutorial Tutorial //玩家的新手教學資料
    {
        get;
        private set;
    }
    /// <summary> 戰鬥結果產生的配對碼 </summary>
    public string[] combatResultIds { get; private set; }

    /// <summary> 設置訪客玩家的資料 </summary>
    public void SetupPlayerInfo(PlayerInfoData data, int metal, int gems, int token)
    {
        // A null field in data falls back to a default: 1 for PlayerId, Level and League, 2000 for
        // MaxExp, 99 for both reward thresholds, and 0 for the rest. The display name is
        // upper-cased.
        PlayerName = data.DisplayName.ToUpper();
        UserId = data.UserId;
        PlayerId = (data.PlayerId == null) ? 1 : data.PlayerId.Value;
        AllianceName = data.AllianceName;
        Level = (data.Level == null) ? 1 : data.Level.Value;
        MaxExp = (data.MaxExp == null) ? 2000 : data.MaxExp.Value;
        CurrentExp = (data.CurrentExp == null) ? 0 : data.CurrentExp.Value;
        RankPoint = (data.RankPoint == null) ? 0 : data.RankPoint.Value;
        Wins = (data.Wins == null) ? 0 : data.Wins.Value;
        MaxStreak = (data.MaxStreak == null) ? 0 : data.MaxStreak.Value;
        MaxDamage = (data.MaxDamage == null) ? 0 : data.MaxDamage.Value;
        MaxKills = (data.MaxKills == null) ? 0 : data.MaxKills.Value;
        Avg_Damage = (data.Avg_Damage == null) ? 0 : data.Avg_Damage.Value;
        League = (data.League == null) ? 1 : data.League.Value;
        RewardLeague = (data.RewardLeague == null) ? 99 : data.RewardLeague.Value;
        RewardLevel = (data.RewardLevel == null) ? 99 : data.RewardLevel.Value;
        Metal = metal;
        Gems = gems;
        Token = token;

        // PlayerUpgrade and Tutorial are created only once and keep their state across repeated
        // setup calls.
        if(PlayerUpgrade == null)
        {
            PlayerUpgrade = new PlayerUpgrade();
        }

        if(Tutorial == null)
        {
            Tutorial = new Tutorial();
        }

        // 設置載具資料
        if(Mechs == null)
        {
            Mechs = new Dictionary<int, PlayerMech>();
        }
        // The mech table is rebuilt from scratch and keyed by each vehicle's PlayerPartId.
        // Dictionary.Add throws if two mechs share a PlayerPartId.
        Mechs.Clear();
        int count = data.Mechs.Length;
        for (int i = 0; i < count; i++)
        {
            Mechs.Add(data.Mechs[i].Vehicle.PlayerPartId, data.Mechs[i]);
        }
    }

    /// <summary> 增加玩家擁有的戰鬥單位 </summary>
    public void AddVehicle(PlayerMech mech)
    {
        // A duplicate PlayerPartId replaces the stored mech and logs a warning instead of
        // throwing.
        int partId = mech.Vehicle.PlayerPartId;
        if(Mechs.ContainsKey(partId))
        {   // 更新玩家該戰鬥單位的資料
            Mechs[partId] = mech;
            Debug.LogWarning("The Same Vehicle Part Id.");
        }
        else
        {   // 增加玩家新戰鬥單位
            Mechs.Add(partId, mech);
        }
    }

    /// <summary> 玩家釋放載具 </summary>
    public void RemoveVehicle(int vehiclePartId)
    {
        if(!Mechs.ContainsKey(vehiclePartId))
        {
            Debug.LogWarning("Invalid Vehicle Part Id.");
            return;
        }
        
        Mechs.Remove(vehiclePartId);
    }
    /// <summary> 更新出戰槽位金額 </summary>
    public void UpdateBattleSlotCost(int currency, int cost)
    {
        // The raw integer is cast to CurrencyType without a range check.
        CurrencyType type = (CurrencyType)currency;
        BattleSlotPrice = new BattleSlotPrice(type, cost);
    }

    /// <summary> 載入戰鬥出場單位 </summary>
    public void SetupBattleMechIds(int[] ids)
    {
        BattleIds = ids;
    }

    /// <summary> 更新對戰紀錄的配對碼 </summary>
    public void UpdateMatchID(string[] ids)
    {
        combatResultIds = ids;
    }
    /// <summary> 確認玩家倉庫零件 </summary>
    public void CheckAttachmentState(EquippableAttachment newAttachment)
    {
        // Copies the equip side, grid, mech index and vehicle from newAttachment onto the stored
        // inventory object with the same PlayerPartId. The change is made in place, so every
        // holder of that object sees it.
        EquippableAttachment attachment = InventoryParts.Where(x => x.PlayerPartId == newAttachment.PlayerPartId).FirstOrDefault();
        if(attachment.EquippedSide != newAttachment.EquippedSide)
        {
            attachment.EquippedSide = newAttachment.EquippedSide;
        }
        if(attachment.EquippedGrid.X != newAttachment.EquippedGrid.X 
            || attachment.EquippedGrid.Y != newAttachment.EquippedGrid.Y)
        {
            attachment.EquippedGrid = newAttachment.EquippedGrid;
        }
        if(attachment.MechIndex != newAttachment.MechIndex)
        {
            attachment.MechIndex = newAttachment.MechIndex;
        }
        if(attachment.Vehicle != newAttachment.Vehicle)
        {
            attachment.Vehicle = newAttachment.Vehicle;
        }
    }

    /// <summary> 載入玩家擁有的倉庫零件 </summary>
    public void SetInventoryParts(EquippableAttachment[] parts)
    {
        InventoryParts = parts;
    }

    /// <summary> 更新玩家擁有的倉庫零件 </summary>
    public void UpdateInventory(bool isAdd, EquippableAttachment attachment)
    {
        // Works on a list copy and then assigns a new array. Callers that kept the old
        // InventoryParts array keep seeing the old contents.
        List<EquippableAttachment> listParts = new List<EquippableAttachment>(InventoryParts);
        if(isAdd)
        {
            listParts.Add(attachment);
        }
        else
        {
            // A removal matches on PlayerPartId, so the passed attachment does not have to be the
            // same object; if nothing matches, the inventory is left as it was.
            EquippableAttachment removeAttachment = InventoryParts.Where(x => x.PlayerPartId == attachment.PlayerPartId).FirstOrDefault();
            if(removeAttachment != null)
            {
                listParts.Remove(removeAttachment);
            }
        }
        InventoryParts = (EquippableAttachment[])(listParts.ToArray().Clone());
    }

    /// <summary> 增加玩家倉庫零件 </summary>
    public void AddAttachments(EquippableAttachment[] attachments)
    {
        List<EquippableAttachment> listParts = new List<EquippableAttachment>(InventoryParts);
        listParts.AddRange(attachments);
        InventoryParts = (EquippableAttachment[])(listParts.ToArray().Clone());
    }

    /// <summary> 重置零件狀態 </summary>
    public void ResetAttachmentState(int[] attachmentPartIds)
    {
        // Moves each listed part to UnequipAxis with side None. That position is what
        // IsEnoughIdleAttachment and the idle-part pass of CheckRecommendUpgradePart treat as
        // unequipped. Ids not found in the inventory are skipped.
        for (int i = 0; i < attachmentPartIds.Length; i++)
        {
            EquippableAttachment attachment = InventoryParts.Where(x => x.PlayerPartId == attachmentPartIds[i]).FirstOrDefault();
            if(attachment != null)
            {
                attachment.EquippedGrid = Constants.Attachment.UnequipAxis;
                attachment.EquippedSide = EquipSide.None;
            }
        }
    }

    /// <summary> 儲存玩家名稱 </summary>
    public void SavePlayerName(string name)
    {
        PlayerName = name;
        // The top bar is refreshed only when a UIController exists, so these setters also work
        // before the UI is loaded.
        if (UIController.Instance != null)
            UIController.Instance.TopBarController.UpdateName(name);
    }

    /// <summary> 儲存玩家金屬數量 </summary>
    public void SavePlayerMetal(int metal)
    {
        Metal = metal;
        if (UIController.Instance != null)
            UIController.Instance.TopBarController.UpdateMetal(Metal);
    }

    /// <summary> 儲存玩家鑽石數量 </summary>
    public void SavePlayerGems(int gems)
    {
        Gems = gems;
        if (UIController.Instance != null)
            UIController.Instance.TopBarController.UpdateGems(Gems);
    }

    /// <summary> 儲存玩家代幣數量 </summary>
    public void SavePlayerToken(int token)
    {
        // Tokens have no top-bar display, so only the stored value changes.
        Token = token;
    }

    /// <summary> 更新玩家貨幣 </summary>
    public void UpdatePlayerBalance(int metal, int gems)
    {
        SavePlayerMetal(metal);
        SavePlayerGems(gems);
    }

    /// <summary> 更新玩家等級資料 </summary>
    public void UpdatePlayerLevelState(int level, int xp, int next)
    {
        Level = level;
        CurrentExp = xp;
        MaxExp = next;
        // Unlike the Save methods, this calls UIController.Instance with no null check.
        UIController.Instance.TopBarController.UpdateLevel(level, CurrentExp, MaxExp);
    }

    /// <summary> 獎勵階段: 更新等級獎勵進度 </summary>
    public void UpdateRewardLevel(int newLevel)
    {
        RewardLevel = newLevel;
    }

    /// <summary> 獎勵階段: 更新聯盟獎勵進度 </summary>
    public void UpdateLeague(int newLeague)
    {
        RewardLeague = newLeague;
    }

    /// <summary> 是否開啟領取等級獎勵 </summary>
    public bool CheckLevelUp()
    {
        // CheckLoginLevel is true while the player is still below the reward threshold. Example:
        // Level 5 with the default RewardLevel 99 sets it to true and returns false; Level 99 or
        // higher shows the level-up modal and returns true.
        UIController.Instance.LobbyManager.LobbyTokenAnimControl.CheckLoginLevel = (Level < RewardLevel);
        if (Level >= RewardLevel)
        {
            UIController.Instance.PlayerLevelUpModalView.ShowLevelUp(Level);
            return true;
        }
        return false;
    }
    /// <summary> 是否開啟領取聯盟獎勵 </summary>
    public void CheckLeagueUp()
    {
        // The last league seen is stored per PlayerId under "League_" plus the id, and -1 means
        // nothing has been stored yet. On first run it records the current league and raises no
        // modal.
        string leagueKey = "League_" + PlayerId.ToString();
        int checkLeague = PlayerPrefs.GetInt(leagueKey, -1);
        if(checkLeague == -1)
        {
            PlayerPrefs.SetInt(leagueKey, League);
            UIController.Instance.LobbyManager.LobbyTokenAnimControl.CheckLoginLeague = true;
            return;
        }

        if(League == checkLeague)
        {
            UIController.Instance.LobbyManager.LobbyTokenAnimControl.CheckLoginLeague = true;
            return;
        }

        // The new league is stored before any modal shows, so a promotion is announced only once.
        // Example: stored 2, League 3, RewardLeague 3 shows the modal with isWin true and sets
        // CheckLoginLeague to false; a drop to a lower league only updates the stored value.
        PlayerPrefs.SetInt(leagueKey, League);
        if(League > checkLeague)
        {
            bool isWin = (League >= RewardLeague) ? true : false;
            UIController.Instance.PlayerLeagueUpModalView.ShowLeagueUp(League, isWin);
            UIController.Instance.LobbyManager.LobbyTokenAnimControl.CheckLoginLeague = false;
        }else{
            UIController.Instance.LobbyManager.LobbyTokenAnimControl.CheckLoginLeague = true;
        }
    }
    /// <summary> 更新玩家對戰結果的排位點數 </summary>
    public void UpdatePlayerRankPoint(int rp)
    {
        RankPoint = rp;
    }

    /// <summary> 載入玩家擁有的道具資料 </summary>
    public void SetPlayerItems(Item[] items)
    {
        Items = items;
    }

    /// <summary> 更新玩家的道具庫存數量 </summary>
    public void UpdatePlayeItems(int id, int amount)
    {
        Item findItem = null;
        if(Items == null)
        {
            // When no item exists yet, the item object is built from data through
            // Util.ItemDataAssetCreateRequest and its Amount is set to the given value. The value
            // is stored as given, not added to an existing count.
            findItem = new Util.ItemDataAssetCreateRequest(id, false).CreatedAsset;
            findItem.Amount = amount;
            List<Item> itemList = new List<Item>();
            itemList.Add(findItem);
            Items = itemList.ToArray();
        }
        else
        {
            findItem = Items.Where(x=> x.ID == id).FirstOrDefault();
            if(findItem == null)
            {
                List<Item> itemList = new List<Item>(Items);
                findItem = new Util.ItemDataAssetCreateRequest(id, false).CreatedAsset;
                findItem.Amount = amount;
                itemList.Add(findItem);
                Items = itemList.ToArray();
            }
            else
            {
                // An existing item is changed in place, so the Items array keeps the same
                // reference.
                findItem.Amount = amount;
            }
        }
    }

    /// <summary> 取得道具庫存數量 </summary>
    public int GetItemAmount(int id)
    {
        if(Items == null)
        {
            return 0;
        }
        // Linear scan; returns the first matching item's amount, or 0 when the item is missing or
        // the list is not loaded.
        for(int i = 0; i < Items.Length; i++)
        {
            if(Items[i].ID == id)
            {
                return Items[i].Amount;
            }
        }
        return 0;
    }

    /// <summary> 取得戰鬥出場的機體資料 </summary>
    public PlayerMech[] GetBattleMechs()
    {
        List<PlayerMech> list = new List<PlayerMech>();
        for(int i = 0; i < BattleIds.Length; i++)
        {
            // A negative id marks the end of the filled slots, so later entries are ignored.
            // Example: BattleIds {3, 7, -1, 9} yields the mechs for 3 and 7. Every id before the
            // first negative one must be a key in Mechs, or the dictionary indexer throws.
            if(BattleIds[i] < 0)
            {
                break;
            }
            list.Add(Mechs[BattleIds[i]]);
        }
        return list.ToArray();
    }

    /// <summary> 判斷玩家當前貨幣是否足夠 </summary>
    public bool IsEnoughCurrency(CurrencyType currency, int price)
    {
        if(currency == CurrencyType.Metal)
        {
            // The balances are read from GameMain.Instance.Player, not from this instance's
            // fields.
            return (GameMain.Instance.Player.Metal >= price);
        }
        else if(currency == CurrencyType.Gems)
        {
            return (GameMain.Instance.Player.Gems >= price);
        }
        else if(currency == CurrencyType.Token)
        {
            return (GameMain.Instance.Player.Token >= price);
        }

        // Any other CurrencyType value logs a warning and counts as not enough.
        Debug.LogWarning("Invalid Currency Type: " + currency.ToString());
        return (false);
    }

    /// <summary> 判斷玩家當前道具數量是否足夠 </summary>
    public bool IsEnoughItem(int id, int amount)
    {
        // Requires Items to be loaded; a missing item, or one with fewer than amount units,
        // returns false.
        Item item = Items.Where(x => x.ID == id).FirstOrDefault();
        if(item == null)
        {
            return false;
        }
        else
        {
            if(item.Amount < amount)
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary> 判斷玩家空閒零件是否足夠 </summary>
    public bool IsEnoughIdleAttachment(int id, int amount)
    {
        // Counts inventory parts with the given data Id, not PlayerPartId, that sit at
        // UnequipAxis. Example: three idle parts with Id 12 and amount 2 returns true.
        int currentAmount = InventoryParts.Where(x => x.EquippedGrid.X == IxsaNia.Constants.Attachment.UnequipAxis.X 
            && x.EquippedGrid.Y == IxsaNia.Constants.Attachment.UnequipAxis.Y && x.Id == id).Count();

        if(currentAmount < amount)
        {
            return false;
        }

        return true;
    }

    /// <summary> 檢查推薦升級零件 </summary>
    public IEnumerator CheckRecommendUpgradePart()
    {
        int dataId = -1;
        int partId = -1;
        int nextLv = -1;
        int minLevel = 99;
        bool isBreak = false;

        // RecommendUpgrade is set to the -1 values here when no slot is free, and it is assigned
        // again at the end of the coroutine.
        if(!GameMain.Instance.Player.PlayerUpgrade.CheckEmptyUpgradeSlot())
        {
            RecommendUpgrade = new RecommendUpgradePart(dataId, partId, nextLv);
        }

        // The vehicle pass runs only when HaveTutorial returns false for the UpgradeVehicle
        // chapter.
        if(!Tutorial.HaveTutorial(TutorialChapter.UpgradeVehicle))
        {
            for(int i = 0; i < BattleIds.Length; i++)
            {
                if(Mechs.ContainsKey(BattleIds[i]))
                {
                    if(Level > Mechs[BattleIds[i]].Vehicle.Level && Mechs[BattleIds[i]].Vehicle.Level < Mechs[BattleIds[i]].Vehicle.MaxLevel)
                    {
                        if(Mechs[BattleIds[i]].Vehicle.Level == 1)
                        {
                            dataId = Mechs[BattleIds[i]].Vehicle.Id;
                            partId = Mechs[BattleIds[i]].Vehicle.PlayerPartId;
                            nextLv = 2;
                            RecommendUpgrade = new RecommendUpgradePart(dataId, partId, nextLv);
                            isBreak = true;
                            break;
                        }
                        else if(Mechs[BattleIds[i]].Vehicle.Level < minLevel)
                        {
                            minLevel = Mechs[BattleIds[i]].Vehicle.Level;
                            dataId = Mechs[BattleIds[i]].Vehicle.Id;
                            partId = Mechs[BattleIds[i]].Vehicle.PlayerPartId;
                            nextLv = Mechs[BattleIds[i]].Vehicle.Level + 1;
                        }
                        
                    }
                    else
                    {
                        continue;
                    }
                }
                // Yielding null resumes the coroutine on the next frame, so a long lineup is
                // scanned over several frames.
                yield return null;
            }
        }
        
        // The attachment pass is skipped once a level-1 vehicle has been chosen. An attachment
        // replaces an earlier vehicle candidate only when its level is strictly lower than that
        // candidate's.
        if(!Tutorial.HaveTutorial(TutorialChapter.UpgradeWeapon) && !isBreak)
        {
            for(int i = 0; i < BattleIds.Length; i++)
            {
                if(isBreak)
                {
                    break;
                }
                if(Mechs.ContainsKey(BattleIds[i]))
                {
                    foreach(var kvp in Mechs[BattleIds[i]].EquippedAttachments)
                    {
                        if(isBreak)
                        {
                            break;
                        }
                        for(int j = 0; j < kvp.Value.Count; j++)
                        {
                            if(Level > kvp.Value[j].Level && kvp.Value[j].Level < kvp.Value[j].MaxLevel)
                            {
                                if(kvp.Value[j].Level == 1)
                                {
                                    dataId = kvp.Value[j].Id;
                                    partId = kvp.Value[j].PlayerPartId;
                                    nextLv = 2;
                                    RecommendUpgrade = new RecommendUpgradePart(dataId, partId, nextLv);
                                    isBreak = true;
                                    break;
                                }
                                else if(kvp.Value[j].Level < minLevel)
                                {
                                    minLevel = kvp.Value[j].Level;
                                    dataId = kvp.Value[j].Id;
                                    partId = kvp.Value[j].PlayerPartId;
                                    nextLv = kvp.Value[j].Level + 1;
                                }

                                yield return null;
                            }
                        }
                    }
                }
            }

            // Idle inventory parts are considered only when neither the lineup vehicles nor their
            // attachments gave a candidate.
            if(dataId == -1)
            {
                for(int i = 0; i < InventoryParts.Length; i++)
                {
                    if(InventoryParts[i].EquippedGrid.X == IxsaNia.Constants.Attachment.UnequipAxis.X 
                        && InventoryParts[i].EquippedGrid.Y == IxsaNia.Constants.Attachment.UnequipAxis.Y 
                            && Level > InventoryParts[i].Level && InventoryParts[i].Level < InventoryParts[i].MaxLevel)
                    {
                        if(InventoryParts[i].Level == 1)
                        {
                            dataId = InventoryParts[i].Id;
                            partId = InventoryParts[i].PlayerPartId;
                            nextLv = 2;
                            RecommendUpgrade = new RecommendUpgradePart(dataId, partId, nextLv);
                            break;
                        }
                        else if(InventoryParts[i].Level < minLevel)
                        {
                            minLevel = InventoryParts[i].Level;
                            dataId = InventoryParts[i].Id;
                            partId = InventoryParts[i].PlayerPartId;
                            nextLv = InventoryParts[i].Level + 1;
                        }

                        yield return null;
                    }
                }
            }
        }

        // Publishes the final candidate, or -1 values when nothing qualified.
        RecommendUpgrade = new RecommendUpgradePart(dataId, partId, nextLv);
    }
}
/// <summary> 貨幣與價格結構 </summary>
public struct BattleSlotPrice
{
    public CurrencyType Type;
    public int Cost;

    public BattleSlotPrice(CurrencyType type, int cost)
    {
        this.Type = type;
        this.Cost = cost;
    }
}
