/*
 * Derives a player mech's stats from its vehicle and equipped attachments: energy and weight limit
 * checks, summed damage and armor, enhancement bonuses, speed, and a PR value. The methods only
 * read the mech and keep their running totals in the shared value and weapon fields. Each method
 * that adds into value sets it to zero first, so no result depends on an earlier call. Values are
 * cast to int term by term, which truncates fractions before summing.
 */
using MECH = Mech.Data;
using UnityEngine;

public class MechStatCalculator
{
    public static MechStatCalculator Instance;

    #region 參數
    /// <summary>
    /// 暫存數值
    /// </summary>
    private int value;

    /// <summary>
    /// 暫存的武器裝備
    /// </summary>
    private MECH.WeaponAttachment weapon;
    #endregion 參數

    /// <summary>
    /// 用於檢查機甲總能量是否超過MaxEnergy的上限
    /// </summary>
    /// <returns></returns>
    public bool IsExceedsTheEnergyLimit(MECH.PlayerMech mech)
    {
        // Both sides are truncated before the comparison. For example, a MaxEnergy of 10.9 against
        // an energy of 10.5 compares 10 with 10, which does not exceed the limit.
        int max = (int)mech.Vehicle.EnhancedProperty.MaxEnergy.FinalValue;

        if ((int)mech.Vehicle.AttachmentsEnergy > max) return true;

        return false;
    }

    /// <summary>
    /// 用於檢查武器能量是否可以加入(即能量不足)
    /// </summary>
    /// <param name="mech"></param>
    /// <param name="attachment"></param>
    /// <returns></returns>
    public bool IsEnoughTheEnergy(MECH.PlayerMech mech, MECH.EquippableAttachment attachment)
    {
        // Attachments that are not weapons always fit, because only a weapon's EnergyCost is
        // counted.
        if (!(attachment is MECH.WeaponAttachment)) return true;
        weapon = (MECH.WeaponAttachment)attachment;
        int max = (int)mech.Vehicle.EnhancedProperty.MaxEnergy.FinalValue;
        // Reaching the limit exactly is allowed. For example, 8 plus a cost of 2 against a max of
        // 10 returns true.
        if (((int)mech.Vehicle.AttachmentsEnergy + (int)weapon.EnergyCost) <= max) return true;

        return false;
    }

    /// <summary>
    /// <para>用於檢查機甲總重量是否超過WeightCapacity的上限</para>
    /// 能量大於WeightCapacity返回true
    /// 反之false
    /// </summary>
    /// <returns></returns>
    public bool IsExceedsTheWeightCapacityLimit(MECH.PlayerMech mech)
    {
        int max = (int)mech.Vehicle.EnhancedProperty.WeightCapacity.FinalValue;

        // Same truncation as the energy check. Equal to capacity counts as within the limit.
        if ((int)mech.Vehicle.AttachmentsWeight > max) return true;

        return false;
    }

    /// <summary>
    /// 取得某個機甲的全部傷害
    /// </summary>
    /// <returns></returns>
    public int GetMechDamage(MECH.PlayerMech mech)
    {
        value = 0;

        foreach (var equip in mech.EquippedAttachments)
        {
            for (int i = 0; i < equip.Value.Count; i++)
            {
                if (equip.Value[i] is MECH.WeaponAttachment)
                {
                    weapon = (MECH.WeaponAttachment)equip.Value[i];
                    // Adds each weapon's base spec damage and its enhancement delta, truncating
                    // each term separately.
                    value += (int)weapon.Spec.Damage.Value + (int)equip.Value[i].EnhancedProperty.Damage.EnhanceValue;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// 取得所有身上的裝備護盾值
    /// </summary>
    /// <param name="mech"></param>
    /// <returns></returns>
    public int GetMechAttachmentArmor(MECH.PlayerMech mech)
    {
        value = 0;

        foreach (var equip in mech.EquippedAttachments)
        {
            for (int i = 0; i < equip.Value.Count; i++)
            {
                // Counts every equipped attachment, not only weapons: base armor plus the
                // enhancement delta.
                value += (int)equip.Value[i].MaxArmor.Value + (int)equip.Value[i].EnhancedProperty.MaxArmor.EnhanceValue;
            }
        }

        return value;
    }

    /// <summary>
    /// 取得總攻擊力加成
    /// </summary>
    /// <returns></returns>
    public int GetTotalDamageAddition(MECH.PlayerMech mech)
    {
        // For each weapon, compares Formula.CalculationAttack on the base spec with the same
        // formula on the enhanced stats, and sums the differences. Fire rate always comes from the
        // spec.
        value = 0;

        foreach (var equip in mech.EquippedAttachments)
        {
            for (int i = 0; i < equip.Value.Count; i++)
            {
                if (equip.Value[i] is MECH.WeaponAttachment)
                {
                    weapon = (MECH.WeaponAttachment)equip.Value[i];
                    int oldDamage       = Formula.CalculationAttack
                                                (weapon.Spec.Damage.Value, weapon.Spec.MaxAmmo, weapon.Spec.FireRate, weapon.Spec.ReloadTime);
                    // An enhanced FinalValue of 0 falls back to the spec value. A weapon with no
                    // enhancement therefore feeds identical inputs to both calls and adds 0.
                    float enhanceDamage = equip.Value[i].EnhancedProperty.Damage.FinalValue    ==0 ? weapon.Spec.Damage.Value : equip.Value[i].EnhancedProperty.Damage.FinalValue;
                    float enhanceAmmo   = equip.Value[i].EnhancedProperty.MaxAmmo.FinalValue   ==0 ? weapon.Spec.MaxAmmo : equip.Value[i].EnhancedProperty.MaxAmmo.FinalValue;
                    float enhanceReload = equip.Value[i].EnhancedProperty.ReloadTime.FinalValue==0 ? weapon.Spec.ReloadTime : equip.Value[i].EnhancedProperty.ReloadTime.FinalValue;
                    int newDamage       = Formula.CalculationAttack
                                                (enhanceDamage, (int)enhanceAmmo, weapon.Spec.FireRate, enhanceReload);
                    value += newDamage - oldDamage;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// 取得背包護盾值加成
    /// </summary>
    /// <returns></returns>
    public int GetTotalArmorAddition(MECH.PlayerMech mech)
    {
        value = 0;

        foreach (var equip in mech.EquippedAttachments)
        {
            for (int i = 0; i < equip.Value.Count; i++)
            {
                // Sums only the enhancement deltas, truncated per attachment. For example, two
                // deltas of 0.6 add 0, not 1.
                value += (int)equip.Value[i].EnhancedProperty.MaxArmor.EnhanceValue;
            }
        }

        return value;
    }

    /// <summary>
    /// 取得背包彈藥加成
    /// </summary>
    /// <param name="mech"></param>
    /// <returns></returns>
    public int GetTotalAmmoAddition(MECH.PlayerMech mech)
    {
        value = 0;

        foreach (var equip in mech.EquippedAttachments)
        {
            for (int i = 0; i < equip.Value.Count; i++)
            {
                value += (int)equip.Value[i].EnhancedProperty.MaxAmmo.EnhanceValue;
            }
        }

        return value;
    }

    /// <summary>
    /// 取得背包換彈時間加成
    /// </summary>
    /// <param name="mech"></param>
    /// <returns></returns>
    public int GetTotalReloadAddition(MECH.PlayerMech mech)
    {
        value = 0;

        foreach (var equip in mech.EquippedAttachments)
        {
            for (int i = 0; i < equip.Value.Count; i++)
            {
                value += (int)equip.Value[i].EnhancedProperty.ReloadTime.EnhanceValue;
            }
        }

        return value;
    }

    /// <summary>
    /// 取得速度加成
    /// </summary>
    /// <param name="mech"></param>
    /// <returns></returns>
    public int GetTotalSpeedAddition(MECH.PlayerMech mech)
    {
        value = 0;
        // Counts only a speed-up. For example, a modifier of 1.2 on a speed of 50 gives 60 − 50 =
        // 10. A modifier of 1 or less returns 0.
        if (mech.Vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue > 1)
        {
            float addSpeed = mech.Vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue * mech.Vehicle.Speed.Value;
            value = (int)(addSpeed - mech.Vehicle.Speed.Value);
        }

        return value;
    }

    /// <summary>
    /// 取得速度
    /// </summary>
    /// <param name="mech"></param>
    /// <returns></returns>
    public int GetVehicleSpeed(MECH.PlayerMech mech)
    {
        // Caps the result at MaxSpeed. For example, 1.2 × 50 = 60 with a MaxSpeed of 55 gives 55,
        // while GetTotalSpeedAddition still reports 10.
        return (int)Mathf.Min(mech.Vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue * mech.Vehicle.Speed.Value, mech.Vehicle.MaxSpeed.Value);
    }

    /// <summary>
    /// 取得機甲PR值
    /// </summary>
    /// <param name="mech"></param>
    /// <returns></returns>
    public int GetMechPR(MECH.PlayerMech mech)
    {
        value = 0;

        foreach (var equip in mech.EquippedAttachments)
        {
            for (int i = 0; i < equip.Value.Count; i++)
            {
                value += (int)equip.Value[i].MaxArmor.Value;
            }
        }

        // Adds the vehicle's final armor to the attachments' base armor, leaving out attachment
        // enhancements, unlike GetMechAttachmentArmor.
        return (int)mech.Vehicle.EnhancedProperty.MaxArmor.FinalValue + value;
    }

    /// <summary>
    /// 取得配件PR值
    /// </summary>
    /// <param name="attachment"></param>
    /// <returns></returns>
    public int GetAttachmentPR(MECH.EquippableAttachment attachment)
    {
        // Equals the per-attachment term that GetMechPR adds up.
        return (int)attachment.MaxArmor.Value;
    }
}
