/*
 * Computes enhanced stats for equipped parts and for vehicles. For a part, Cal first captures the
 * part's previous final stats as a baseline and then resets its enhanced property to the part's
 * base stats. It then walks the grid cells the part covers in a 2D map of enhancer lists, adds
 * each enhancer's attributes once and records on that enhancer what it contributed. Final values
 * are Original plus Enhance, and Cal returns the change since the previous run. The vehicle
 * overload applies walk-speed enhancements from the vehicle's own enhancement list. Both overloads
 * finish by writing a debug log for the locally owned vehicle.
 */
using Mech.Data;
using UnityEngine;

namespace Mech {

public static class EnhancementCalculator
{
	/// <summary>
	/// Recomputes the part's EnhancedProperty in place and returns deltas rather than totals. Each
	/// returned field is the new final value minus the baseline captured on entry, and attack is
	/// measured through Formula.CalculationAttack. The enhancers array is indexed [x, y] by map
	/// cell and may be null, in which case only the base values are reset. startGridAxis is added
	/// to every cell offset together with EquippedGrid.
	/// </summary>
	public static EnhancedValue Cal(
		EquippableAttachment attachment,
		System.Collections.Generic.List<AttachmentEnhancer>[,] enhancers, 
		GridAxis startGridAxis = default(GridAxis))
	{
		float armor = 0f, atk = 0f, reloadTime = 0f, ammo = 0f;

		bool hasReCalculate = false;
		// When the part already has an enhanced property, the previous run's values become the
		// baseline. Each stat uses its last FinalValue, or its unenhanced base when that
		// FinalValue is zero. For weapons, the attack baseline is the combined figure from
		// Formula.CalculationAttack rather than the raw damage.
		if (attachment.EnhancedProperty != null) 
		{
			armor = attachment.EnhancedProperty.MaxArmor.FinalValue == 0
				? attachment.MaxArmor.Value
				: attachment.EnhancedProperty.MaxArmor.FinalValue;
			if (attachment is WeaponAttachment) 
			{
				var wp = (WeaponAttachment) attachment;
				var originalAtk = attachment.EnhancedProperty.Damage.FinalValue == 0
					? wp.Spec.Damage.Value
					: attachment.EnhancedProperty.Damage.FinalValue;
				var originalAmmo = attachment.EnhancedProperty.MaxAmmo.FinalValue == 0
					? wp.Spec.MaxAmmo
					: attachment.EnhancedProperty.MaxAmmo.FinalValue;
				var originalReloadTime = attachment.EnhancedProperty.ReloadTime.FinalValue == 0
					? wp.Spec.ReloadTime
					: attachment.EnhancedProperty.ReloadTime.FinalValue;
				ammo = originalAmmo;
				reloadTime = originalReloadTime;
				atk = Formula.CalculationAttack(originalAtk, (int)originalAmmo, wp.Spec.FireRate, originalReloadTime);
			}
			hasReCalculate = true;
		}
		
		// Every run starts from a fresh property, so EnhanceValue totals from earlier runs never
		// carry over. Only the baselines captured above survive the reset.
		attachment.EnhancedProperty = new EquippableEnhanceableProperty();
		attachment.EnhancedProperty.MaxArmor.OriginalValue = attachment.MaxArmor.Value;
		// This branch runs only when there was no previous property. The baseline is then read
		// from the fresh instance, falling back to the base stat when its FinalValue is zero.
		if (!hasReCalculate)
		{
			armor = attachment.EnhancedProperty.MaxArmor.FinalValue == 0
				? attachment.MaxArmor.Value
				: attachment.EnhancedProperty.MaxArmor.FinalValue;
		}
		
		if (attachment is WeaponAttachment)
		{
			var wp = (WeaponAttachment) attachment;
			// Original values always come from the weapon spec, so the percentage enhancements
			// below are taken of the unenhanced stats.
			attachment.EnhancedProperty.Damage.OriginalValue = wp.Spec.Damage.Value;
			attachment.EnhancedProperty.ReloadTime.OriginalValue = wp.Spec.ReloadTime;
			attachment.EnhancedProperty.MaxAmmo.OriginalValue = wp.Spec.MaxAmmo;

			if (!hasReCalculate)
			{
				var originalAtk = attachment.EnhancedProperty.Damage.FinalValue == 0
					? wp.Spec.Damage.Value
					: attachment.EnhancedProperty.Damage.FinalValue;
				var originalAmmo = attachment.EnhancedProperty.MaxAmmo.FinalValue == 0
					? wp.Spec.MaxAmmo
					: attachment.EnhancedProperty.MaxAmmo.FinalValue;
				var originalReloadTime = attachment.EnhancedProperty.ReloadTime.FinalValue == 0
					? wp.Spec.ReloadTime
					: attachment.EnhancedProperty.ReloadTime.FinalValue;
				
				ammo = originalAmmo;
				reloadTime = originalReloadTime;
				atk = Formula.CalculationAttack(originalAtk, (int)originalAmmo, wp.Spec.FireRate, originalReloadTime);
			}
		}

		if (enhancers != null)
		{
			int xLen = enhancers.GetLength(0);
			int yLen = enhancers.GetLength(1);
			var appliedEnhancerIds = new System.Collections.Generic.HashSet<int>();
			// Grids holds cell offsets relative to the part, and the clone is shifted in place
			// into map coordinates. For example, offsets (0,0) and (1,0) with EquippedGrid (2,3)
			// and startGridAxis (0,0) give map cells (2,3) and (3,3).
			var listGrid = (GridAxis[])attachment.Grids.Clone();

			for (int axisIdx = 0, len = listGrid.Length; axisIdx < len; axisIdx++)
			{
				listGrid[axisIdx].X += (attachment.EquippedGrid.X + startGridAxis.X);
				listGrid[axisIdx].Y += (attachment.EquippedGrid.Y + startGridAxis.Y);
				
				// Cells outside the map, or without an enhancer list, are skipped. A part that
				// hangs over the edge of the map is therefore enhanced only through its in-map
				// cells.
				if (IsOutOfGridMap(listGrid[axisIdx], xLen, yLen))
				{
					continue;
				}

				if (enhancers[listGrid[axisIdx].X, listGrid[axisIdx].Y] == null)
				{
					continue;
				}

				for (int count = enhancers[listGrid[axisIdx].X, listGrid[axisIdx].Y].Count, i = 0; i < count; i++)
				{
					var enhancer = enhancers[listGrid[axisIdx].X, listGrid[axisIdx].Y][i];
					// An enhancer that covers several of this part's cells is counted only once,
					// tracked by its EnhancerId.
					if (appliedEnhancerIds.Contains(enhancer.EnhancerId))
					{
						continue;
					}

					float _armor = 0f, _atk = 0f, _reloadTime = 0f;
					int _ammo = 0;

					if (attachment is WeaponAttachment)
					{
						var wp = (WeaponAttachment)attachment;
						// Weapons accept armor, attack, reload time and ammo enhancements.
						// GetEnhanceAttributeRealValue gives zero for any attribute that targets a
						// different weapon type.
						for (var enhanceIdx = 0; enhanceIdx < enhancer.AttachmentEnhancement.Enhancements.Length; enhanceIdx++)
						{
							if (enhancer.AttachmentEnhancement.Enhancements[enhanceIdx].Enhance == EnhanceType.MaxArmor)
							{
								var enhanceValue = GetEnhanceAttributeRealValue(enhancer.AttachmentEnhancement.Enhancements[enhanceIdx], attachment.MaxArmor.Value, wp.WeaponType);
								_armor += enhanceValue;
								attachment.EnhancedProperty.MaxArmor.EnhanceValue += enhanceValue;
							}
							else if (enhancer.AttachmentEnhancement.Enhancements[enhanceIdx].Enhance == EnhanceType.ATK)
							{
								// Attack percentages are taken of the spec damage.
								// GetFinalDamageFromATK then converts that attack amount into a
								// damage amount, using the spec ammo, fire rate and reload time,
								// before it is added.
								var enhanceValue = GetEnhanceAttributeRealValue(enhancer.AttachmentEnhancement.Enhancements[enhanceIdx], attachment.EnhancedProperty.Damage.OriginalValue, wp.WeaponType);
								_atk = enhancer.AttachmentEnhancement.Enhancements[enhanceIdx].Value;
								attachment.EnhancedProperty.Damage.EnhanceValue += GetFinalDamageFromATK(enhanceValue, wp.Spec.MaxAmmo, wp.Spec.FireRate, wp.Spec.ReloadTime);
							}
							else if (enhancer.AttachmentEnhancement.Enhancements[enhanceIdx].Enhance == EnhanceType.ReloadTime)
							{
								var enhanceValue = GetEnhanceAttributeRealValue(enhancer.AttachmentEnhancement.Enhancements[enhanceIdx], attachment.EnhancedProperty.ReloadTime.OriginalValue, wp.WeaponType);
								_reloadTime = enhanceValue;
								attachment.EnhancedProperty.ReloadTime.EnhanceValue += enhanceValue;
							}
							else if (enhancer.AttachmentEnhancement.Enhancements[enhanceIdx].Enhance == EnhanceType.Ammo)
							{
								var enhanceValue = GetEnhanceAttributeRealValue(enhancer.AttachmentEnhancement.Enhancements[enhanceIdx], attachment.EnhancedProperty.MaxAmmo.OriginalValue, wp.WeaponType);
								_ammo = (int)enhanceValue;
								attachment.EnhancedProperty.MaxAmmo.EnhanceValue += enhanceValue;
							}
						}
					}
					else
					{
						// Non-weapon parts take only max armor enhancement. Because the weapon
						// type stays None here, an attribute aimed at a specific weapon type
						// yields zero.
						for (var enhanceIdx = 0; enhanceIdx < enhancer.AttachmentEnhancement.Enhancements.Length; enhanceIdx++)
						{
							if (enhancer.AttachmentEnhancement.Enhancements[enhanceIdx].Enhance == EnhanceType.MaxArmor)
							{
								var enhanceValue = GetEnhanceAttributeRealValue(enhancer.AttachmentEnhancement.Enhancements[enhanceIdx], attachment.MaxArmor.Value);
								_armor = enhanceValue;
								attachment.EnhancedProperty.MaxArmor.EnhanceValue += enhanceValue;
							}
						}
					}
					

					// The record stored on the enhancer holds several kinds of value. For armor it
					// holds the amounts summed over attributes on weapons, or the last amount on
					// other parts. For attack it holds the attack attribute's configured Value.
					// For reload time and ammo it holds the converted amounts of the last matching
					// attributes. Records are structs in a HashSet, so records with equal fields
					// collapse into one.
					var info = new EnhancedValue(_armor, _atk, _reloadTime, _ammo);
					enhancer.EnhancedAttachmentList.Add(new EnhancedAttachment(attachment.PlayerPartId, info));
					appliedEnhancerIds.Add(enhancer.EnhancerId);
					
				}
			}
			appliedEnhancerIds.Clear();
		}
		// Each returned field is a change from the baseline. For example, a baseline armor of 100
		// and a new final of 130 returns 30. On a first run the baseline is the base stat, so the
		// delta equals the total enhancement.
		attachment.EnhancedProperty.MaxArmor.FinalValue = attachment.EnhancedProperty.MaxArmor.OriginalValue + attachment.EnhancedProperty.MaxArmor.EnhanceValue;
		armor = attachment.EnhancedProperty.MaxArmor.FinalValue - armor;

		if (attachment is WeaponAttachment)
		{
			attachment.EnhancedProperty.Damage.FinalValue = attachment.EnhancedProperty.Damage.OriginalValue + attachment.EnhancedProperty.Damage.EnhanceValue;
			attachment.EnhancedProperty.ReloadTime.FinalValue = attachment.EnhancedProperty.ReloadTime.OriginalValue + attachment.EnhancedProperty.ReloadTime.EnhanceValue;
			// Ammo is floored, so fractional percentage gains never add a partial round. The int
			// casts below depend on this.
			attachment.EnhancedProperty.MaxAmmo.FinalValue = Mathf.Floor(attachment.EnhancedProperty.MaxAmmo.OriginalValue + attachment.EnhancedProperty.MaxAmmo.EnhanceValue);
			var wp = (WeaponAttachment)attachment;
			var finalAtk = attachment.EnhancedProperty.Damage.FinalValue;
			// The attack delta compares combined attack figures from Formula.CalculationAttack
			// rather than raw damage. The new figure uses the enhanced damage, ammo and reload
			// time together with the spec fire rate.
			atk = Formula.CalculationAttack(finalAtk, (int)attachment.EnhancedProperty.MaxAmmo.FinalValue, wp.Spec.FireRate, attachment.EnhancedProperty.ReloadTime.FinalValue) - atk;
			ammo = attachment.EnhancedProperty.MaxAmmo.FinalValue - ammo;
			reloadTime = attachment.EnhancedProperty.ReloadTime.FinalValue - reloadTime;
		}

		LogAttachmentEnhancementInfo(attachment);
		return new EnhancedValue(armor, atk, reloadTime, (int)ammo);
	}

	/// <summary>
	/// Rebuilds the vehicle's enhanced property from its base armor, its GunCap as the energy
	/// original and its base walk speed modifier. It then applies walk-speed attributes from every
	/// part in VehicleEnhancements. Unlike the part overload, it returns nothing and keeps no
	/// baseline.
	/// </summary>
	public static void Cal(MechVehicle vehicle)
    {
        vehicle.EnhancedProperty = new VehicleEnhanceableProperty();

        vehicle.EnhancedProperty.MaxArmor.OriginalValue = vehicle.MaxArmor.Value;
		vehicle.EnhancedProperty.MaxEnergy.OriginalValue = vehicle.GunCap;
		vehicle.EnhancedProperty.WalkSpeedModifier.OriginalValue = vehicle.WalkSpeedModifier;

		// A missing list is replaced by an empty one, so code that reads VehicleEnhancements
		// afterwards finds a list.
		if (vehicle.VehicleEnhancements == null)
        {
            vehicle.VehicleEnhancements = new System.Collections.Generic.List<EquippableAttachment>();
        }

		for (int  enhancementCount = vehicle.VehicleEnhancements.Count, idx = 0; idx < enhancementCount; idx++)
		{
			var enhancement = vehicle.VehicleEnhancements[idx];
            // Only WalkSpeed attributes contribute here, as amounts relative to the vehicle's base
            // walk speed modifier. This method ignores all other attribute types.
            for (int enhanceAttributeIdx = 0; enhanceAttributeIdx < enhancement.VehicleEnhancement.Enhancements.Length; enhanceAttributeIdx++)
            {
                if (enhancement.VehicleEnhancement.Enhancements[enhanceAttributeIdx].Enhance == EnhanceType.WalkSpeed)
                {
                    vehicle.EnhancedProperty.WalkSpeedModifier.EnhanceValue += GetEnhanceAttributeRealValue(enhancement.VehicleEnhancement.Enhancements[enhanceAttributeIdx], vehicle.WalkSpeedModifier);
                }
            }		
        }

        // Only walk speed is enhanced above. The other sums use whatever the fresh property holds
        // in their EnhanceValue, and weight capacity's OriginalValue is not set in this method.
        vehicle.EnhancedProperty.MaxArmor.FinalValue = vehicle.EnhancedProperty.MaxArmor.OriginalValue + vehicle.EnhancedProperty.MaxArmor.EnhanceValue;
		vehicle.EnhancedProperty.MaxEnergy.FinalValue = vehicle.EnhancedProperty.MaxEnergy.OriginalValue + vehicle.EnhancedProperty.MaxEnergy.EnhanceValue;
        vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue = vehicle.EnhancedProperty.WalkSpeedModifier.OriginalValue + vehicle.EnhancedProperty.WalkSpeedModifier.EnhanceValue;
        vehicle.EnhancedProperty.WeightCapacity.FinalValue = vehicle.EnhancedProperty.WeightCapacity.OriginalValue + vehicle.EnhancedProperty.WeightCapacity.EnhanceValue;
		LogVehicleEnhancementInfo(vehicle);
	}

	/// <summary>
	/// 加成數值計算
	/// </summary>
	private static float GetEnhanceAttributeRealValue(EnhanceAttribute attribute, float originalValue, MechWeaponType weaponType = MechWeaponType.None)
    {
        // Returns zero when the attribute targets a different weapon type. A Real value is a flat
        // amount; any other type is a percentage of originalValue. For example, an originalValue
        // of 200 with Value 15 gives 30. Callers without a weapon pass None, so attributes aimed
        // at a weapon type yield zero for them.
        if (attribute.TargetType != MechWeaponType.None && attribute.TargetType != weaponType)
        {
            return 0f;
        }

        if (attribute.Type == ValueType.Real)
        {
            return attribute.Value;
        }
        else
        {
            return originalValue * attribute.Value * 0.01f;
        }
	}

	/// <summary>
	/// Divides the attack amount by a factor of 0.5 plus half the ratio of ammo to (ammo × fireRate
	/// + reloadTime). For example, ammo 10, fireRate 0.2 and reloadTime 2 give 10/4 = 2.5, then
	/// 1.25 + 0.5 = 1.75, so an attack of 35 becomes 20. With ammo 0 and a nonzero reload time, the
	/// factor is 0.5 and the attack doubles.
	/// </summary>
	private static float GetFinalDamageFromATK(float atk, int ammo, float fireRate, float reloadTime)
	{
		return atk / (ammo / (ammo * fireRate + reloadTime) * 0.5f + 0.5f);
    }

	/// <summary>
	/// Valid cells run from 0 to length minus one on each axis, and negative coordinates count as
	/// outside.
	/// </summary>
	public static bool IsOutOfGridMap(GridAxis lookupAxis, int xLength, int yLength)
	{
		return (lookupAxis.X >= xLength || lookupAxis.X < 0 || lookupAxis.Y >= yLength || lookupAxis.Y < 0);
	}

    /// <summary>
    /// Writes only when the battle debug logger exists and the part's vehicle prefab is owned
    /// locally through its PhotonView. attachment.Vehicle is read without a null check, so it must
    /// be set before Cal is called. A changed stat logs its original and final values; an unchanged
    /// one logs only the original. Numbers use the invariant culture.
    /// </summary>
    private static void LogAttachmentEnhancementInfo(EquippableAttachment attachment)
    {
        if (UI.Battle.ExoDebugLogger.Instance != null && attachment.Vehicle.Prefab != null && attachment.Vehicle.Prefab.GetComponent<PhotonView>().isMine)
        {
            if (!Mathf.Approximately(attachment.EnhancedProperty.MaxArmor.FinalValue, attachment.EnhancedProperty.MaxArmor.OriginalValue))
            {
                var log = string.Format(
                    "{0} Max Armor {1} = > {2}",
                    attachment.Name,
                    attachment.EnhancedProperty.MaxArmor.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    attachment.EnhancedProperty.MaxArmor.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }
            else
            {
                var log = string.Format(
                    "{0} Max Armor => {1}",
                    attachment.Name,
                    attachment.EnhancedProperty.MaxArmor.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }

            if (!Mathf.Approximately(attachment.EnhancedProperty.Damage.FinalValue, attachment.EnhancedProperty.Damage.OriginalValue))
            {
                var log = string.Format(
                    "{0} Max Damage {1} => {2}",
                    attachment.Name,
                    attachment.EnhancedProperty.Damage.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    attachment.EnhancedProperty.Damage.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }
            else
            {
                var log = string.Format(
                    "{0} Max Damage => {1}",
                    attachment.Name,
                    attachment.EnhancedProperty.Damage.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }

            if (!Mathf.Approximately(attachment.EnhancedProperty.MaxAmmo.FinalValue, attachment.EnhancedProperty.MaxAmmo.OriginalValue))
            {
                var log = string.Format(
                    "{0} Max Ammo {1} => {2}",
                    attachment.Name,
                    attachment.EnhancedProperty.MaxAmmo.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    attachment.EnhancedProperty.MaxAmmo.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }
            else
            {
                var log = string.Format(
                    "{0} Max Ammo => {1}",
                    attachment.Name,
                    attachment.EnhancedProperty.MaxAmmo.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }

            if (!Mathf.Approximately(attachment.EnhancedProperty.ReloadTime.FinalValue, attachment.EnhancedProperty.ReloadTime.OriginalValue))
            {
                var log = string.Format(
                    "{0} ReloadTime {1} => {2}",
                    attachment.Name,
                    attachment.EnhancedProperty.ReloadTime.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    attachment.EnhancedProperty.ReloadTime.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }
            else
            {
                var log = string.Format(
                    "{0} ReloadTime => {1}",
                    attachment.Name,
                    attachment.EnhancedProperty.ReloadTime.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }

            UI.Battle.ExoDebugLogger.Instance.AddLog("===================================");
        }
    }

    /// <summary>
    /// Uses the same gating and the same changed-or-unchanged format as the part log. It covers the
    /// vehicle's armor, energy, walk speed and weight capacity, followed by a separator line.
    /// </summary>
    private static void LogVehicleEnhancementInfo(MechVehicle vehicle)
    {
        if (UI.Battle.ExoDebugLogger.Instance != null && vehicle.Prefab != null && vehicle.Prefab.GetComponent<PhotonView>().isMine)
        {
            if (!Mathf.Approximately(vehicle.EnhancedProperty.MaxArmor.FinalValue, vehicle.EnhancedProperty.MaxArmor.OriginalValue))
            {
                var log = string.Format(
                    "{0} Max Armor {1} => {2}",
                    vehicle.Name,
                    vehicle.EnhancedProperty.MaxArmor.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    vehicle.EnhancedProperty.MaxArmor.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }
            else
            {
                var log = string.Format(
                    "{0} Max Armor => {1}",
                    vehicle.Name,
                    vehicle.EnhancedProperty.MaxArmor.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }

            if (!Mathf.Approximately(vehicle.EnhancedProperty.MaxEnergy.FinalValue, vehicle.EnhancedProperty.MaxEnergy.OriginalValue))
            {
                var log = string.Format(
                    "{0} Max Energy {1} => {2}",
                    vehicle.Name,
                    vehicle.EnhancedProperty.MaxEnergy.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    vehicle.EnhancedProperty.MaxEnergy.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }
            else
            {
                var log = string.Format(
                    "{0} Max Energy => {1}",
                    vehicle.Name,
                    vehicle.EnhancedProperty.MaxEnergy.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }

            if (!Mathf.Approximately(vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue, vehicle.EnhancedProperty.WalkSpeedModifier.OriginalValue))
            {
                var log = string.Format(
                    "{0} Walk Speed {1} => {2}",
                    vehicle.Name,
                    vehicle.EnhancedProperty.WalkSpeedModifier.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            } 
            else
            {
                var log = string.Format(
                    "{0} Walk Speed => {1}",
                    vehicle.Name,
                    vehicle.EnhancedProperty.WalkSpeedModifier.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }

            if (!Mathf.Approximately(vehicle.EnhancedProperty.WeightCapacity.FinalValue, vehicle.EnhancedProperty.WeightCapacity.OriginalValue))
            {
                var log = string.Format(
                    "{0} Weight Bearing {1} => {2}",
                    vehicle.Name,
                    vehicle.EnhancedProperty.WeightCapacity.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    vehicle.EnhancedProperty.WeightCapacity.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }
            else
            {
                var log = string.Format(
                    "{0} Weight Bearing => {1}",
                    vehicle.Name,
                    vehicle.EnhancedProperty.WeightCapacity.OriginalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                );
                UI.Battle.ExoDebugLogger.Instance.AddLog(log);
            }

            UI.Battle.ExoDebugLogger.Instance.AddLog("===================================");
        }
    }
}

}
