/*
 * Defines the serialized data for equippable mech parts and the records that the enhancement
 * calculation writes into them. Fields set by designers on the assets, such as tier, energy cost
 * and the enhancement definitions, sit beside hidden runtime fields. The runtime fields record
 * where a part is equipped, which vehicle owns it and its current enhanced stats. Enhancer parts
 * also keep a set of per-part enhancement records, and they are identified by their Unity instance
 * id.
 */
namespace Mech.Data
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using Sirenix.OdinInspector;
	using UnityEngine;

	[CreateAssetMenu(menuName = "Data/Armor", fileName = "Armor"), ShowOdinSerializedPropertiesInInspector]
	public class EquippableAttachment : GridableAttachment
	{
		public string GridStyle;
		public EquipSide EquippableSide;
		public int Tier;
		public float EnergyCost;
		public float ExplosionDamage;
		public VehicleEnhanceProperty VehicleEnhancement;

		[HideInInspector]
		public int MechIndex;
		[HideInInspector]
		public EquipSide EquippedSide;
		[HideInInspector]
		public GridAxis EquippedGrid = IxsaNia.Constants.Attachment.UnequipAxis;
		[HideInInspector, JsonIgnore]
		public MechVehicle Vehicle;
		[HideInInspector, JsonIgnore]
		public EquippableEnhanceableProperty EnhancedProperty = new EquippableEnhanceableProperty();
	}

	public class EquippableEnhanceableProperty
	{
		public EnhancedProperty MaxArmor;
		public EnhancedProperty ReloadTime;
		public EnhancedProperty MaxAmmo;
		public EnhancedProperty Damage;
		public EnhancedProperty ExplosionDamage;
	}

	[Serializable]
	[CreateAssetMenu(menuName = "Data/WeaponUpgrade", fileName = "WeaponUpgrade")]
	public class UpgradePartData : SerializedScriptableObject
	{
		public int PartId;
		public Dictionary<int, UpgradeRequirement> UpgradeRequirement = new Dictionary<int, UpgradeRequirement>();
	}
	
	public class UpgradeRequirement
	{
		public int Second;
		public CraftRequirementItem[] Requirement = default(CraftRequirementItem[]);
	}

	[Serializable]
	[CreateAssetMenu(menuName = "Data/Enhancer", fileName = "Enhancer")]
	public class AttachmentEnhancer : EquippableAttachment
	{
		public GridAxis[] EnhanceGrids;
		public AttachmentEnhanceProperty AttachmentEnhancement;

		[HideInInspector, JsonIgnore]
		public HashSet<EnhancedAttachment> EnhancedAttachmentList = new HashSet<EnhancedAttachment>();

		/// <summary>
		/// Uses the Unity object instance id, so the value is unique to each loaded object rather
		/// than to each asset. The calculator uses it to apply each enhancer only once per part.
		/// </summary>
		public int EnhancerId
		{
			get
			{
				return GetInstanceID();
			}
		}

	}

	public struct EnhancedAttachment
	{
		public readonly int PlayerPartId;
		public readonly EnhancedValue EnhancedValue;

		public EnhancedAttachment(int partId, EnhancedValue value)
		{
			this.PlayerPartId = partId;
			this.EnhancedValue = value;
		} 
	}
	public struct EnhancedValue
	{
		public readonly float Armor;
		public readonly float Attack;
		public readonly float ReloadTime;
		public readonly int Ammo;

		public EnhancedValue(float armor, float atk, float reloadTime, int ammo)
		{
			this.Armor = armor;
			this.Attack = atk;
			this.ReloadTime = reloadTime;
			this.Ammo = ammo;
		}
	}

    [Serializable]
	public class ExoPart : SerializedScriptableObject
	{
		public int Id; 

		[HideInInspector]
		public int PlayerPartId { get; set; }

		public int Level;

		public string Name;

		public DynamicValue MaxArmor;

		public string Model;

		public int MaxLevel;

		[HideInInspector, JsonIgnore]
		public GameObject Prefab;
	}
}
