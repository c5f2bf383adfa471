/*
 * Builds a mech's equipped attachment parts as a coroutine, one part per frame. Each part is
 * instantiated from AttachmentPool by model, given shared materials, a Status appended to the
 * caller's statusCollection, a hit-point presenter and a Targetable, then placed on its side
 * through MechArmsSetup; weapons on the front, right and left sides are gathered per side. Once
 * every part exists, grids and enhancements are computed, each part's hit points are filled and
 * its armor added to the vehicle, and the side gun lists go to the gun control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mech.Data;
using DraraVan;
using UI.Battle.Presenters;

namespace IxsaNia
{
	public class MechBuilder : MonoBehaviour
	{
		public static MechBuilder Instance;
		/// <summary>
		/// The first material seen under a name is reused for every later part using that name.
		/// </summary>
		Dictionary<string, Material> materialPool = new Dictionary<string, Material>();

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			Instance = null;
		}

		public IEnumerator Setup(PlayerMech mech, MechArmsSetup armsSetup,
			ExobotGunControl gunControl, int team, MechInfo mechInfo, List<Status> statusCollection)
		{

			if (mechInfo.IsMainPlayer)
			{
				// Only the main player registers weapon types in AddToWeaponCollection, so only it
				// clears them first.
				WeaponTypeGenerator.Instance.ClearTypes();
			}
			List<Firearm> leftGuns = new List<Firearm>();
			List<WeaponAttachment> leftGunsAttachments = new List<WeaponAttachment>();
			List<Firearm> rightGuns = new List<Firearm>();
			List<WeaponAttachment> rightGunAttachments = new List<WeaponAttachment>();
			List<Firearm> frontGuns = new List<Firearm>();
			List<WeaponAttachment> frontGunsAttachments = new List<WeaponAttachment>();
			foreach (var kv in mech.EquippedAttachments)
			{
				var count = kv.Value.Count;
				for (int i = 0; i < count; i++)
				{
					GameObject partPrefab = Instantiate(AttachmentPool.Instance.Pool[kv.Value[i].Model]);
					AssignOriginalMaterial(AttachmentPool.Instance.Pool[kv.Value[i].Model], partPrefab);
					partPrefab.SetActive(true);
					// Waits a frame after each part, spreading the instantiation cost over frames.
					yield return null;

					// The part's name becomes its index within its side's list.
					partPrefab.name = i.ToString();
					kv.Value[i].Prefab = partPrefab;
					kv.Value[i].Vehicle = mech.Vehicle;

					Status status = partPrefab.AddComponent<Status>();
					// Index is the part's position in statusCollection, so indices continue from
					// whatever the list already held.
					status.Index = statusCollection.Count;
					status.Owner = mechInfo.gameObject;
					statusCollection.Add(status);

					AttachmentHitPointPresenter presenter = partPrefab.AddComponent<AttachmentHitPointPresenter>();
					presenter.Paramters.Attachment = kv.Value[i];
					presenter.Paramters.Mech = mech;
					presenter.Paramters.SkillHandler = mechInfo.transform.Find("Mech Control/Skill").GetComponent<ExobotSkillControl>();
					presenter.Paramters.HUD = partPrefab.GetComponent<AttachmentHitpointHUD>();
					// Only the main player keeps the hit-point HUD.
					if (!mechInfo.IsMainPlayer)
					{
						presenter.Paramters.HUD.RemoveHUD();
						presenter.Paramters.HUD = null;
					}

					Targetable targetable = partPrefab.AddComponent<Targetable>();
					targetable.Team = team;

					EquipSide side = kv.Key;
					switch (side)
					{
						case EquipSide.Front:
							armsSetup.AttachToFront(partPrefab.transform, kv.Value[i].EquippedGrid);
							if (kv.Value[i] is WeaponAttachment)
							{
								AddToWeaponCollection(partPrefab, (WeaponAttachment)kv.Value[i],
									mechInfo, ref frontGuns, ref frontGunsAttachments);
							}
							break;
						case EquipSide.Back:
							// Back-side parts are placed but never added to a gun list.
							armsSetup.AttachToBack(partPrefab.transform, kv.Value[i].EquippedGrid);
							break;
						case EquipSide.Right:
							armsSetup.AttachToRight(partPrefab.transform, kv.Value[i].EquippedGrid);
							if (kv.Value[i] is WeaponAttachment)
							{
								AddToWeaponCollection(partPrefab, (WeaponAttachment)kv.Value[i],
									mechInfo, ref rightGuns, ref rightGunAttachments);
							}
							break;
						case EquipSide.Left:
							armsSetup.AttachToLeft(partPrefab.transform, kv.Value[i].EquippedGrid,
								mech.Vehicle.EquippableGrids[EquipSide.Left].GetLength(0));
							if (kv.Value[i] is WeaponAttachment)
							{
								AddToWeaponCollection(partPrefab, (WeaponAttachment)kv.Value[i],
									mechInfo, ref leftGuns, ref leftGunsAttachments);
							}
							break;
						case EquipSide.Front | EquipSide.Back:
							break;
						default:
							break;
					}
				}
			}

			PlayerMechExtensions.CalculateFullMapGrids(mech);
			CalEnhancements(mech);
			foreach (var kv in mech.EquippedAttachments)
			{
				// Runs after enhancements are computed, so each part starts at full MaxHitPoint
				// and adds its enhanced MaxArmor to the vehicle's existing value, which is not
				// reset here.
				for (int len = kv.Value.Count, i = 0; i < len; i++)
				{
					Status status = kv.Value[i].Prefab.GetComponent<Status>();
					status.HitPoint.Value = status.MaxHitPoint;
					// Caluate Vehicle's Max Armor
					mech.Vehicle.MaxArmor.Value += (int)kv.Value[i].EnhancedProperty.MaxArmor.FinalValue;
				}
			}
			gunControl.SetSideGuns(leftGuns, leftGunsAttachments, EquipSide.Left);
			gunControl.SetSideGuns(rightGuns, rightGunAttachments, EquipSide.Right);
			gunControl.SetSideGuns(frontGuns, frontGunsAttachments, EquipSide.Front);
		}

		void CalEnhancements(PlayerMech mech)
		{
			mech.CalculateEnhancements(EquipSide.Front);
			mech.CalculateEnhancements(EquipSide.Back);
			mech.CalculateEnhancements(EquipSide.Left);
			mech.CalculateEnhancements(EquipSide.Right);
		}

		void AddToWeaponCollection(GameObject instance, WeaponAttachment weapon, MechInfo mechInfo, 
			ref List<Firearm> guns, ref List<WeaponAttachment> gunAttachments)
		{
			Firearm firearm = instance.GetComponent<Firearm>();
			firearm.Owner = mechInfo.transform;

			// Add to weapon type container
			if (mechInfo.IsMainPlayer)
			{
				// Gets the callback status-handler from type container.
				firearm.HUDStatusHandler = WeaponTypeGenerator.Instance.AddWeapon(weapon.Model, firearm, weapon);
			}

			// The two lists stay index-aligned: entry i of guns belongs to entry i of
			// gunAttachments.
			guns.Add(firearm);
			gunAttachments.Add(weapon);
		}

		public void AssignOriginalMaterial(GameObject from, GameObject to)
		{
			Renderer[] sourceRenderers = from.GetComponentsInChildren<Renderer>(),
				targets = to.GetComponentsInChildren<Renderer>();

			// Renderers are paired by index, so source and instance need the same renderer order;
			// e.g. two parts whose renderers use a material named Hull end up sharing one Material
			// object.
			for (int len = sourceRenderers.Length, i = 0; i < len; i++)
			{
				Material[] targetMaterials = targets[i].materials;
				Material[] sourceMaterials = sourceRenderers[i].materials;
				for (int length = sourceMaterials.Length, j = 0; j < length; j++)
				{
					if (!materialPool.ContainsKey(sourceMaterials[j].name))
					{
						materialPool.Add(sourceMaterials[j].name, sourceMaterials[j]);
					}
					targetMaterials[j] = materialPool[sourceMaterials[j].name];
				}
				targets[i].materials = targetMaterials;
			}
		}
	}
}
