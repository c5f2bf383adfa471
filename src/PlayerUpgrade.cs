/*
 * Tracks the player's upgrade slots and applies finished upgrades to the Player's vehicle and
 * attachment objects in place. A slot counts as free when its DataId is 0 or below; AddUpgradeData
 * fills the first free slot and ResetUpgradeData frees the slot that holds a part.
 * UpgradeAttachment and UpgradeVehicle apply server results, free the slot, record LevelUpData and
 * raise the matching callback. PreviewUpgradeTimeString formats the duration of an upgrade level
 * read from upgrade data assets.
 */
using System;
using System.Linq;
using System.Text;
using Mech.Data;
using Newtonsoft.Json;
using UnityEngine;

public class PlayerUpgrade
{
    public enum UpgradeType{Vehicle = 0, Attachment = 1, All = 2}
    public Action<int> OnUpgradeAttachmentSeccess;
    public Action<int> OnUpgradeVehicleSeccess;

    private string strTimeFormat = "TIME: ";
    public UpgradeSlotInfo[] UpgradeSlotInfo //玩家升級槽資料
    {
        get;
        private set;
    }
    public LevelUpData LevelUpData //玩家升級最高等級需要提示玩家的升級資料 
    {
        get;
        private set;
    }
    UpgradePartData upgradeData;
    private StringBuilder timeStringBuilder;
    /// <summary> 初始化升級槽佇列 </summary>
    public void InitInfo(UpgradeSlotInfo[] infos)
    {
        if(UpgradeSlotInfo == null)
        {
            UpgradeSlotInfo = new UpgradeSlotInfo[infos.Length];
        }
        // The array is assigned by reference, so later slot writes also change the caller's array.
        this.UpgradeSlotInfo = infos;
    }

    /// <summary> 檢查此零件是否在升級佇列裡 </summary>
    public bool CheckPartIsUpgradeState(int id, int playerPartId)
    {
        int count = UpgradeSlotInfo.Length;
        for (int i = 0; i < count; i++)
        {
            if(UpgradeSlotInfo[i].DataId == id && UpgradeSlotInfo[i].PlayerPartId == playerPartId)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary> 檢查是否有正在升級的部件 </summary>
    public bool IsUpgrading(UpgradeType type)
    {
        if(UpgradeSlotInfo == null || UpgradeSlotInfo.Length == 0)
        {
            return false;
        }
        
        for(int i = 0 ; i < UpgradeSlotInfo.Length; i++)
        {
            // DataId below 10000 is treated as a vehicle and above 10000 as an attachment.
            // Example: 500 is a vehicle and 10500 an attachment; exactly 10000 matches only the
            // All type.
            if(UpgradeSlotInfo[i].DataId > 0)
            {
                if(type == UpgradeType.Vehicle && UpgradeSlotInfo[i].DataId < 10000)
                {
                    return true;
                }

                if(type == UpgradeType.Attachment && UpgradeSlotInfo[i].DataId > 10000)
                {
                    return true;
                }

                if(type == UpgradeType.All)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary> 檢查是否有空閒的升級槽 </summary>
    public bool CheckEmptyUpgradeSlot()
    {
        for(int i = 0; i < UpgradeSlotInfo.Length; i++)
        {
            if(UpgradeSlotInfo[i].DataId <= 0)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary> 升級零件成功 </summary>
    public void UpgradeAttachment(EquippableAttachment newAttachment)
    {
        // Only Level, MaxArmor and the weapon damage are copied onto the stored attachment. The
        // cast assumes both objects are WeaponAttachment and throws an InvalidCastException
        // otherwise.
        EquippableAttachment attachment = GameMain.Instance.Player.InventoryParts.Where(x => x.PlayerPartId == newAttachment.PlayerPartId).FirstOrDefault();
        if(attachment == null)
        {
            Debug.LogError("Invalid Player Attachment ID: " + newAttachment.PlayerPartId);
            return;
        }
        attachment.Level = newAttachment.Level;
        attachment.MaxArmor.Value = newAttachment.MaxArmor.Value;
        ((WeaponAttachment)attachment).Spec.Damage.Value = ((WeaponAttachment)newAttachment).Spec.Damage.Value;
        ResetUpgradeData(newAttachment.PlayerPartId);
        LevelUpData = new LevelUpData(newAttachment.PlayerPartId, true);
        if(OnUpgradeAttachmentSeccess != null)
        {
            OnUpgradeAttachmentSeccess(attachment.PlayerPartId);
        }
    }

    /// <summary> 升級載具成功 </summary>
    public void UpgradeVehicle(int vehiclePartId, string jsonData)
    {
        if(!GameMain.Instance.Player.Mechs.ContainsKey(vehiclePartId))
        {
            Debug.LogWarning("Invalid Vehicle Part Id.");
            return;
        }

        // PopulateObject overwrites the fields of the existing Vehicle object from the JSON, so
        // references held elsewhere see the upgraded values.
        JsonConvert.PopulateObject(jsonData, GameMain.Instance.Player.Mechs[vehiclePartId].Vehicle);
        ResetUpgradeData(vehiclePartId);
        LevelUpData = new LevelUpData(vehiclePartId, false);

        if(OnUpgradeVehicleSeccess != null)
        {
            OnUpgradeVehicleSeccess(vehiclePartId);
        }
    }

    /// <summary> 取得升級剩餘結束時間 </summary>
    public double GetEndTime(int playerPartId)
    {
        // Returns 0 with a warning when no slot holds the part.
        UpgradeSlotInfo info = UpgradeSlotInfo.Where(x => x.PlayerPartId == playerPartId).FirstOrDefault();
        if(info == null)
        {
            Debug.LogWarning("info == null");
            return 0;
        }
        return info.EndTime;
    }
    /// <summary> 新增升級資料 </summary>
    public void AddUpgradeData(int dataId, int playerPartId, int nextLevel, long endTime, bool isFree)
    {
        bool isFail = true;
        for(int i = 0; i < UpgradeSlotInfo.Length; i++)
        {
            if(UpgradeSlotInfo[i].DataId <= 0)
            {
                UpgradeSlotInfo upgradeSlotInfo = new UpgradeSlotInfo();
                upgradeSlotInfo.DataId = dataId;
                upgradeSlotInfo.PlayerPartId = playerPartId;
                upgradeSlotInfo.EndTime = endTime;
                // Time.realtimeSinceStartup is stored as the moment the slot was filled, alongside
                // the EndTime the caller provides.
                upgradeSlotInfo.CurrentRealtime = Time.realtimeSinceStartup;
                upgradeSlotInfo.NextLevel = nextLevel;
                upgradeSlotInfo.IsFree = isFree;
                UpgradeSlotInfo[i] = upgradeSlotInfo;
                isFail = false;
                break;
            }
        }
        if(isFail)
        {
            Debug.LogWarning("No Slot To Upgrade!!");
        }
    }

    /// <summary> 重置指定升級資料 </summary>
    public void ResetUpgradeData(int playerPartId)
    {
        for(int i = 0; i < UpgradeSlotInfo.Length; i++)
        {
            if(UpgradeSlotInfo[i].PlayerPartId == playerPartId)
            {
                // A fresh UpgradeSlotInfo has DataId 0, which frees the slot. Only the first match
                // is cleared.
                UpgradeSlotInfo[i] = new UpgradeSlotInfo();
                return;
            }
        }
    }

    public void ClearLevelUpData()
    {
        // -1 marks that there is no pending max-level notice.
        LevelUpData = new LevelUpData(-1, false);
    }

    /// <summary> 預覽升級花費時間 </summary>
    public string PreviewUpgradeTimeString(int id, int level)
    {
        upgradeData = new Util.UpgradeDataAssetCreateRequest(id, false).CreatedAsset;
        if(upgradeData == null)
        {
            return string.Empty;
        }
        // The requirement table is indexed directly by level, so level must be a valid index.
        // Example: 3725 seconds gives "TIME: 1H 2M 5S", and zero units are omitted.
        TimeSpan span = new TimeSpan(0, 0, upgradeData.UpgradeRequirement[level].Second);
        if(timeStringBuilder == null)
        {
            timeStringBuilder = new StringBuilder();
        }
        // The builder is reused between calls and cleared each time.
        timeStringBuilder.Clear();
        timeStringBuilder.Append(strTimeFormat);
        if(span.Days > 0)
        {
            timeStringBuilder.AppendFormat("{0}D ", span.Days.ToString());
        }
        if(span.Hours > 0)
        {
            timeStringBuilder.AppendFormat("{0}H ", span.Hours.ToString());
        }
        if(span.Minutes > 0)
        {
            timeStringBuilder.AppendFormat("{0}M ", span.Minutes.ToString());
        }
        if(span.Seconds > 0)
        {
            timeStringBuilder.AppendFormat("{0}S", span.Seconds.ToString());
        }
        return timeStringBuilder.ToString();
    }
}

public class UpgradeSlotInfo
{
    public int DataId;
    public int PlayerPartId;
    public int NextLevel;
    public double EndTime;
    public float CurrentRealtime;
    public int Status;
    public bool IsFree;
}
/// <summary> 推薦升級零件 </summary>
public struct RecommendUpgradePart
{
    public int DataId;
    public int PlayerPartId;
    public int NextLevel;
    public RecommendUpgradePart(int dataId, int partId, int nextLv)
    {
        this.DataId = dataId;
        this.PlayerPartId = partId;
        this.NextLevel = nextLv;
    }
}
/// <summary> 最高等級升級提示資料 </summary>
public struct LevelUpData
{
    public int PlayerPartId;
    public bool IsAttachment;
    public LevelUpData(int playerPartId, bool isAttachment)
    {
        this.PlayerPartId = playerPartId;
        this.IsAttachment = isAttachment;
    }
}
