/*
 * Runs countdowns for parts in the player's upgrade slots and turns their remaining time into text
 * and a speed-up cost. While anything is upgrading, each frame lowers every occupied slot's
 * EndTime by the real time since that slot's last tick. A slot whose EndTime has reached zero is
 * reset and reported to the server, DataId above 10000 through the weapon call and others through
 * the mech call. IsEnoughMaterial separately checks one level's craft requirements against the
 * player's currencies and items.
 */
using System;
using UnityEngine;

public class UpgradeCounter : MonoBehaviour
{
    public static UpgradeCounter Instance;

    UpgradeSlotInfo tempSlot;

    Mech.Data.UpgradePartData upgradeData;
    TimeSpan upgradeRemainStringTimeSpan;
    string strUpgradeRemainTime;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Update()
    {
        if (GameMain.Instance.Player.PlayerUpgrade == null) return;

        if (!GameMain.Instance.Player.PlayerUpgrade.IsUpgrading(PlayerUpgrade.UpgradeType.All))
        {
            return;
        }

        int length = GameMain.Instance.Player.PlayerUpgrade.UpgradeSlotInfo.Length;

        for (int i = 0; i < length; i++)
        {
            tempSlot = GameMain.Instance.Player.PlayerUpgrade.UpgradeSlotInfo[i];
            // An empty slot (DataId 0) has nothing to count down.
            if (tempSlot.DataId <= 0)
            {
                continue;
            }
            if (tempSlot.EndTime <= 0)
            {
                int playerPartId = tempSlot.PlayerPartId;
                GameMain.Instance.Player.PlayerUpgrade.ResetUpgradeData(playerPartId);
                if (tempSlot.DataId > 10000)
                {
                    GameSparksManager.Instance.UpgradeWeaponWorkDone(playerPartId, false);
                }
                else
                {
                    GameSparksManager.Instance.MechWorkDone(playerPartId, false);
                }
            }
            else
            {
                // CurrentRealtime is the realtimeSinceStartup of the previous tick, so the
                // countdown uses unscaled time; ticks at 10.0 and 10.5 take 0.5 off EndTime.
                tempSlot.EndTime -= (Time.realtimeSinceStartup - tempSlot.CurrentRealtime);
                tempSlot.CurrentRealtime = Time.realtimeSinceStartup;
            }
        }
    }

    public double GetRemainTime(int playerPartId)
    {
        return GameMain.Instance.Player.PlayerUpgrade.GetEndTime(playerPartId);
    }

    /// <summary>
    /// Builds up to lengthOfTime non-zero units, largest first; zero units are skipped and don't
    /// use up the count.
    /// </summary>
    public string GetUpgradeRemainTimeString(int playerPartId, int lengthOfTime = 3)
    {
        strUpgradeRemainTime = string.Empty;

        // The cast drops fractions of a second, so under one second left gives an empty string.
        upgradeRemainStringTimeSpan = TimeSpan.FromSeconds((long)GetRemainTime(playerPartId));

        // 90061 seconds is 1 day, 1 hour, 1 minute, 1 second, and with the default of 3 gives "1D
        // 1H 1M " with a trailing space; 3661 gives "1H 1M 1S".
        int count = 0;

        int day = upgradeRemainStringTimeSpan.Days;
        if (day > 0 && count < lengthOfTime)
        {
            strUpgradeRemainTime += string.Format("{0}D ", day.ToString());
            count++;
        }

        int hour = upgradeRemainStringTimeSpan.Hours;
        if (hour > 0 && count < lengthOfTime)
        {
            strUpgradeRemainTime += string.Format("{0}H ", hour.ToString());
            count++;
        }

        int minute = upgradeRemainStringTimeSpan.Minutes;
        if (minute > 0 && count < lengthOfTime)
        {
            strUpgradeRemainTime += string.Format("{0}M ", minute.ToString());
            count++;
        }

        int second = upgradeRemainStringTimeSpan.Seconds;
        if (second > 0 && count < lengthOfTime)
        {
            strUpgradeRemainTime += string.Format("{0}S", second.ToString());
            count++;
        }

        return strUpgradeRemainTime;
    }

    /// <summary>
    /// Returns -1 when the part's slot is free. Otherwise the cost is remaining minutes to the
    /// power 0.9, so 100 minutes costs 63.
    /// </summary>
    public int GetSpeedUpUpgradeCost(int playerPartId)
    {
        if (Array.Exists(GameMain.Instance.Player.PlayerUpgrade.UpgradeSlotInfo, x => x.PlayerPartId == playerPartId && x.IsFree))
        {
            return -1;
        }

        // Fractional minutes count too: 30 seconds gives 0.5^0.9 ≈ 0.54, which rounds to 1.
        return (int)Math.Round(Math.Pow((GetRemainTime(playerPartId) / 60), 0.9f), 0);
    }

    public bool IsEnoughMaterial(int id, int level)
    {
        // The upgrade data for id is created anew on each call.
        upgradeData = new Util.UpgradeDataAssetCreateRequest(id, false).CreatedAsset;

        if (upgradeData == null)
        {
            return false;
        }

        // level is used directly as an index into UpgradeRequirement, so it must be in range.
        CraftRequirementItem[] tempCraft = upgradeData.UpgradeRequirement[level].Requirement;

        // A level with no requirements counts as not enough rather than free.
        if (tempCraft == null || tempCraft.Length == 0)
        {
            return false;
        }

        bool isEnoughMaterial = false;
        for (int i = 0; i < tempCraft.Length; i++)
        {
            // Requirement ids below 1000 are read as currency type values and all others as item
            // ids; the first shortfall returns false.
            if (tempCraft[i].ID < 1000)
            {
                isEnoughMaterial = GameMain.Instance.Player.IsEnoughCurrency((IxsaNia.CurrencyType)tempCraft[i].ID, tempCraft[i].Amount);
            }
            else
            {
                isEnoughMaterial = GameMain.Instance.Player.IsEnoughItem(tempCraft[i].ID, tempCraft[i].Amount);
            }
            if (!isEnoughMaterial)
            {
                return false;
            }
        }
        return true;
    }
}
