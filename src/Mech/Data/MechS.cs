/*
 * Data types for a mech built from a vehicle and grid-placed attachments, with extension methods
 * that place, remove and boost those parts. Each vehicle side has a GridState map.
 * GetEquippableGrids finds valid roots on a cloned copy and keeps them in static fields, which
 * Equip then checks before marking cells Using and calling ConnectToVehicle. Connect and
 * Disconnect keep the energy total, the per-side part lists, the cell-to-part maps and the
 * enhancer lists in step, either per side or on one combined map laid out by
 * CalculateFullMapGrids. The Calculate methods then write final values to components.
 */
using Mech.Data;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using IxsaNia;
using DraraVan;
using UnityEngine;

namespace Mech.Data
{
    /// <summary>
    /// Wraps an array of EnhanceAttribute values so it serializes as one object;
    /// AttachmentEnhanceProperty below has the same shape.
    /// </summary>
    [System.Serializable]
    public class VehicleEnhanceProperty
    {
        public EnhanceAttribute[] Enhancements;
    }

    [System.Serializable]
    public class AttachmentEnhanceProperty
    {
        public EnhanceAttribute[] Enhancements;
    }

    /// <summary>
    /// Odin-serialized ScriptableObject of gun stats; WeaponAttachment copies it on Awake, so each
    /// weapon instance edits its own Spec.
    /// </summary>
    [Serializable, CreateAssetMenu(menuName = "Data/GunSpec", fileName = "Spec"), ShowOdinSerializedPropertiesInInspector]
    public class GunSpec : SerializedScriptableObject
    {
        //射速
        public float FireRate;
        //射击传播速度
        public float BulletSpeed;
        //射击距离
        public float Range;
        //射击散差
        public float Dispersion;
        //换弹时间
        public float ReloadTime;
        //最大弹药数量
        public int MaxAmmo = 0;
        //射击伤害
        public DynamicValue Damage;
        //连续射击的子弹数量
        public int BulletsPerShoot = 1;

        //溅射伤害的比率(父伤害 * 溅射比率 = 子伤害)
        public float SplashDamageRatio;
        //溅射伤害的范围(单位 : 米)
        public float SplashDamageRange = 5f;
        //溅射伤害的最大击中数量
        public int SplashDamageMaxHitCount = 10;

        //武器是否能自动发射(如果是的话，就不用按住螢幕，就会发射。)
        public bool IsAutoFire = true;

        /// <summary>
        /// 武器的特殊能力
        /// </summary>
        public WeaponSpecialAbility SpecialAbility;
    }

    /// <summary>
    /// Vehicle part data. Fields marked JsonIgnore are runtime state filled by the
    /// PlayerMechExtensions methods; only the rest, including the grid maps, go to JSON.
    /// </summary>
    [System.Serializable]
    public class MechVehicle : ExoPart
    {
        public float GunCap;
        public DynamicValue Speed;
        public DynamicValue MaxSpeed;


        [JsonIgnore] public VehicleSkillSettins VehicleSkill;

        /// <summary>
        /// One GridState map per side, indexed [x, y]. The private setter is why JsonProperty is
        /// needed for JSON to fill it. Equip and Unequip change its cells in place.
        /// </summary>
        [OdinSerialize, ShowInInspector, JsonProperty]
        public Dictionary<EquipSide, GridState[,]> EquippableGrids { get; private set; }
        [JsonIgnore, HideInInspector] public float AttachmentsWeight;
        /// <summary>
        /// Sum of the EnergyCost of connected parts: ConnectToVehicle adds to it and
        /// DisconnectFromVehicle subtracts from it.
        /// </summary>
        [JsonIgnore, HideInInspector] public float AttachmentsEnergy;

        /// <summary>
        /// Parts whose VehicleEnhancement is set, added and removed along with their connection.
        /// </summary>
        [JsonIgnore] public List<EquippableAttachment> VehicleEnhancements { get; set; }
        /// <summary>
        /// Per side, a list of enhancers for each cell that some enhancer reaches; null cells have
        /// none.
        /// </summary>
        [JsonIgnore] public Dictionary<EquipSide, List<AttachmentEnhancer>[,]> AttachmentEnhancements { get; set; }
        /// <summary>
        /// Default multipliers of 1 leave values unchanged until something changes them.
        /// </summary>
        [JsonIgnore, HideInInspector] public float DamageModifier = 1;
        [JsonIgnore, HideInInspector] public float WalkSpeedModifier = 1;
        /// <summary>
        /// When true, enhancer boosts go to FullMapAttachmentEnhancements instead of the per-side
        /// arrays; CalculateFullMapGrids must have run first.
        /// </summary>
        [JsonIgnore] public bool IsFullGridMapEnhance;
        /// <summary>
        /// Offset of each side inside the combined map, set by CalculateFullMapGrids.
        /// </summary>
        [JsonIgnore] public Dictionary<EquipSide, GridAxis> FullMapStartGrid { get; set; }
        [JsonIgnore] public bool IsFullMapGridInitialized { get; set; }
        [JsonIgnore] public List<AttachmentEnhancer>[,] FullMapAttachmentEnhancements { get; set; }
        [JsonIgnore, HideInInspector] public VehicleEnhanceableProperty EnhancedProperty = new VehicleEnhanceableProperty();
        [JsonIgnore, HideInInspector] public GameObject SetupModel;
    }

    /// <summary>
    /// Enhanced values for the vehicle; CalculateVehicleEnhancements reads
    /// WalkSpeedModifier.FinalValue from it.
    /// </summary>
    public class VehicleEnhanceableProperty
    {
        public EnhancedProperty MaxArmor;
        public EnhancedProperty WalkSpeedModifier;
        public EnhancedProperty WeightCapacity;
        public EnhancedProperty MaxEnergy;
    }

    [System.Serializable]
    public class PlayerMech
    {
        /// <summary>
        /// Parts per side in connect order; the dictionary uses the ExobotComparers.EquipSide
        /// comparer.
        /// </summary>
        [JsonIgnore]
        public Dictionary<EquipSide, List<EquippableAttachment>> EquippedAttachments { get; private set; }//sides and parts
        /// <summary>
        /// For each side, the part occupying each cell, or null. ConnectToVehicle builds it lazily
        /// at the size of that side's grid.
        /// </summary>
        [JsonIgnore]
        public Dictionary<EquipSide, EquippableAttachment[,]> EquippedAttachmentsGridMap { get; private set; }//to check grids have been used or not
        /// <summary>
        /// Must be assigned before equipping or calculating, since those paths dereference it.
        /// </summary>
        [JsonIgnore]
        public MechVehicle Vehicle;
        [JsonIgnore]
        public bool IsDestroyed;

        public PlayerMech()
        {
            EquippedAttachments = new Dictionary<EquipSide, List<EquippableAttachment>>(ExobotComparers.EquipSide);
            EquippedAttachmentsGridMap = new Dictionary<EquipSide, EquippableAttachment[,]>();
        }
    }

    [System.Serializable]
    public struct GridAxis
    {
        public int X;
        public int Y;

        public GridAxis(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Result of GetEquippableGrids: the valid root cells and a preview map with PendingToUse
    /// marks.
    /// </summary>
    public class PotentialEquippableGrids
    {
        public List<GridAxis> EquippableGrids;
        public GridState[,] PreviewGrids;
    }

    public static class PlayerMechExtensions
    {
        /// <summary>
        /// Static, so shared by all mechs: this is the last GetEquippableGrids result, read and
        /// then cleared by Equip.
        /// </summary>
        static List<GridAxis> _currentEquippableGrids;
        static EquipSide _currentEquipSide;
        /// <summary>
        /// The eight neighbours of a cell, diagonals included, walked around it in order.
        /// </summary>
        static GridAxis[] _surroundGrids = new GridAxis[]
        {
            new GridAxis(-1,-1),
            new GridAxis(-1,0),
            new GridAxis(-1,1),
            new GridAxis(0,1),
            new GridAxis(1,1),
            new GridAxis(1,0),
            new GridAxis(1,-1),
            new GridAxis(0,-1)
        };
        /// <summary>
        /// Lays Left, Front and Right side by side and puts Back above them at column lCount,
        /// aligning the three lower sides on their last row. Example: Left 2x3, Front 4x5, Right
        /// 2x3 and Back height 2 give maxHeight 5, starts Left (0,2), Front (2,0), Right (6,2) and
        /// Back (2,5), and an 8x7 map. It runs once; after the flag is set, later grid changes are
        /// not reflected. All four sides must exist in EquippableGrids, or the lookups throw.
        /// </summary>
        public static void CalculateFullMapGrids(this PlayerMech mech)
        {
            if (mech.Vehicle.IsFullMapGridInitialized)
            {
                return;
            }
            var lCount = mech.Vehicle.EquippableGrids[EquipSide.Left].GetLength(0);
            var lMaxHeight = mech.Vehicle.EquippableGrids[EquipSide.Left].GetLength(1);

            var fCount = mech.Vehicle.EquippableGrids[EquipSide.Front].GetLength(0);
            var fMaxHeight = mech.Vehicle.EquippableGrids[EquipSide.Front].GetLength(1);

            var rCount = mech.Vehicle.EquippableGrids[EquipSide.Right].GetLength(0);
            var rMaxHeight = mech.Vehicle.EquippableGrids[EquipSide.Right].GetLength(1);

            var baMaxHeight = mech.Vehicle.EquippableGrids[EquipSide.Back].GetLength(1);

            var maxHeight = lMaxHeight >= rMaxHeight ? lMaxHeight : rMaxHeight;
            maxHeight = maxHeight >= fMaxHeight ? maxHeight : fMaxHeight;

            mech.Vehicle.FullMapStartGrid = new Dictionary<EquipSide, GridAxis>();
            mech.Vehicle.FullMapStartGrid[EquipSide.Left] = new GridAxis(0, maxHeight - lMaxHeight);
            mech.Vehicle.FullMapStartGrid[EquipSide.Front] = new GridAxis(lCount, maxHeight - fMaxHeight);
            mech.Vehicle.FullMapStartGrid[EquipSide.Right] = new GridAxis(lCount + fCount, maxHeight - rMaxHeight);
            // Back starts at Front's column and just above the tallest side, so none of its cells
            // overlap the others.
            mech.Vehicle.FullMapStartGrid[EquipSide.Back] = new GridAxis(lCount, maxHeight);

            int width = lCount + fCount + rCount;
            int height = maxHeight + baMaxHeight;

            mech.Vehicle.FullMapAttachmentEnhancements = new List<AttachmentEnhancer>[width, height];
            mech.Vehicle.IsFullMapGridInitialized = true;
        }
        /// <summary>
        /// Checks that the side exists, has a grid and is allowed by the part's EquippableSide
        /// flags; otherwise it returns null with an error. It then tests every cell as a root and
        /// keeps the roots whose footprint fits. Example: a part with cells (0,0) and (1,0) on an
        /// all-Active 3x1 grid keeps roots (0,0) and (1,0), and rejects (2,0) because (3,0) is
        /// outside.
        /// </summary>
        public static PotentialEquippableGrids GetEquippableGrids(this PlayerMech mech, EquippableAttachment attachment, EquipSide side, out ExoError error)
        {
            error = null;
            if (!mech.Vehicle.EquippableGrids.ContainsKey(side))
            {
                error = new ExoError((int)EquipErrorCode.NonExistentEquippableSide, $"The equip side: {side} doesn't exist.");
                return null;
            }
            if (mech.Vehicle.EquippableGrids[side] == null)
            {
                error = new ExoError((int)EquipErrorCode.NoWorkingGrids, $"There is no working grids.");
                return null;
            }
            // Flags test: side must be fully inside EquippableSide, so Left|Front passes for Front
            // but fails for Back.
            if ((attachment.EquippableSide & side) != side)
            {
                error = new ExoError((int)EquipErrorCode.WrongEquipSide, $"This part cannot equip to side: {side}");
                return null;
            }
            // Works on a clone so the PendingToUse preview marks never reach the vehicle's real
            // grid.
            GridState[,] sourceMap = (GridState[,])mech.Vehicle.EquippableGrids[side].Clone();
            _currentEquipSide = side;
            var xCount = sourceMap.GetLength(0);
            var yCount = sourceMap.GetLength(1);
            var checkEq = new GridAxis();
            var potential = new PotentialEquippableGrids();
            var axises = new List<GridAxis>();

            for (int x = 0; x < xCount; x++)
            {
                for (int y = 0; y < yCount; y++)
                {

                    // Scans roots in x-major order. A root is kept only when every covered cell is
                    // inside the grid and neither Inactive nor Using.
                    if (sourceMap[x, y] == GridState.Inactive || sourceMap[x, y] == GridState.Using)
                    {
                        continue;
                    }
                    // Footprint offsets are relative to the root: a root at (x, y) covers (x + dx,
                    // y + dy) for each offset.
                    var grids = attachment.Grids;
                    var length = attachment.Grids.Length;
                    bool available = true;
                    for (int i = 0; i < length; i++)
                    {

                        checkEq.X = x + grids[i].X;
                        checkEq.Y = y + grids[i].Y;
                        if (checkEq.X >= xCount || checkEq.X < 0 || checkEq.Y >= yCount || checkEq.Y < 0 || sourceMap[checkEq.X, checkEq.Y] == GridState.Inactive || sourceMap[checkEq.X, checkEq.Y] == GridState.Using)
                        {
                            available = false;
                            break;
                        }
                    }
                    if (available)
                    {
                        // Marks the accepted footprint as PendingToUse. Later roots may still use
                        // those cells, because only Inactive and Using block a root.
                        for (int i = 0; i < length; i++)
                        {
                            checkEq.X = x + grids[i].X;
                            checkEq.Y = y + grids[i].Y;
                            sourceMap[checkEq.X, checkEq.Y] = GridState.PendingToUse;
                        }
                        axises.Add(new GridAxis(x, y));
                    }
                }
            }
            potential.PreviewGrids = sourceMap;
            potential.EquippableGrids = axises;
            // Saved for Equip, which reads this list right after calling this method.
            _currentEquippableGrids = potential.EquippableGrids;
            return potential;

        }
        /// <summary>
        /// Rejects parts already placed, recomputes the roots for the side, and accepts equipGrid
        /// only if it is one of them. On success it records the grid, side and mech id on the part,
        /// marks the footprint Using on the real grid and connects the part.
        /// </summary>
        public static bool Equip(this PlayerMech mech, EquippableAttachment attachment, GridAxis equipGrid, EquipSide side, out ExoError error)
        {
            error = null;
            if (!mech.Vehicle.EquippableGrids.ContainsKey(side))
            {
                error = new ExoError((int)EquipErrorCode.NonExistentEquippableSide, "The part is equipped already.");
                return false;
            }
            if (attachment.EquippedGrid.X != IxsaNia.Constants.Attachment.UnequipAxis.X && attachment.EquippedGrid.Y != IxsaNia.Constants.Attachment.UnequipAxis.Y)
            {
                error = new ExoError((int)EquipErrorCode.PartIsUsing, "The part is equipped already.");
                return false;
            }
            // Refreshes _currentEquippableGrids and _currentEquipSide for this part and side, so
            // the checks below use fresh roots.
            if (mech.GetEquippableGrids(attachment, side, out error) == null)
            {
                return false;
            }
            if (side != _currentEquipSide)
            {
                error = new ExoError((int)EquipErrorCode.NotOnWorkingGridsSide, "You're trying to equip the part to a non-working side and that is not allowed.");
                return false;
            }
            bool isContains = false;
            for (int i = 0; i < _currentEquippableGrids.Count; i++)
            {
                if (_currentEquippableGrids[i].X == equipGrid.X && _currentEquippableGrids[i].Y == equipGrid.Y)
                {
                    isContains = true;
                    break;
                }
            }
            if (!isContains)
            {
                error = new ExoError((int)EquipErrorCode.EquipGridNotAllowed, "Equip gird (" + equipGrid.X + ", " + equipGrid.Y + ") is not allowed.");
                return false;
            }
            attachment.EquippedGrid = equipGrid;
            attachment.EquippedSide = side;
            attachment.MechIndex = mech.Vehicle.PlayerPartId;
            // No bounds checks here; the root was just validated, so the whole footprint fits.
            UpdateGridState(mech.Vehicle.EquippableGrids[side], attachment.Grids, equipGrid, GridState.Using);
            // Dropped once used; the next Equip recomputes it anyway.
            _currentEquippableGrids = null;

            mech.ConnectToVehicle(attachment);
            return true;
        }

        /// <summary>
        /// Adds a placed part to the mech's bookkeeping: energy, per-side list, cell map and
        /// enhancements. Parts whose grid holds -1 on either axis are treated as unequipped and
        /// ignored. It needs EquippedGrid and EquippedSide already set, as Equip does.
        /// </summary>
        public static void ConnectToVehicle(this PlayerMech mech, EquippableAttachment attachment)
        {
            if (attachment.EquippedGrid.X == IxsaNia.Constants.Attachment.UnequipAxis.X || attachment.EquippedGrid.Y == IxsaNia.Constants.Attachment.UnequipAxis.Y)
                return;
            var side = attachment.EquippedSide;
            mech.Vehicle.AttachmentsEnergy += attachment.EnergyCost;
            // Lists and maps are created per side on first connect, so a side that never held a
            // part has neither.
            if (!mech.EquippedAttachments.ContainsKey(side))
            {
                mech.EquippedAttachments[side] = new List<EquippableAttachment>();
            }
            if (!mech.EquippedAttachmentsGridMap.ContainsKey(side))
            {
                int countX = mech.Vehicle.EquippableGrids[side].GetLength(0);
                int countY = mech.Vehicle.EquippableGrids[side].GetLength(1);
                mech.EquippedAttachmentsGridMap[side] = new EquippableAttachment[countX, countY];
            }
            DeployAttachmentsToGridMap(mech.EquippedAttachmentsGridMap[side], attachment);
            mech.EquippedAttachments[side].Add(attachment);
            // Uses the vehicle's current IsFullGridMapEnhance mode; RemoveEnhancements must see
            // the same mode to undo it.
            mech.AddEnhancements(attachment, mech.Vehicle.IsFullGridMapEnhance);
        }
        /// <summary>
        /// Only parts in this side's list can be removed. The cells go back to Active before
        /// disconnecting, and the part's grid and side are reset last, because
        /// DisconnectFromVehicle and RemoveEnhancements still read them.
        /// </summary>
        public static bool Unequip(this PlayerMech mech, EquippableAttachment attachment, EquipSide side, out ExoError error)
        {
            error = null;
            if (!mech.EquippedAttachments.ContainsKey(side))
            {
                error = new ExoError((int)EquipErrorCode.NonExistentEquippedSide, "No such of equipped side: " + side);
                return false;
            }
            if (!mech.EquippedAttachments[side].Contains(attachment))
            {
                error = new ExoError((int)EquipErrorCode.PartNotFoundInEquippableGrids, "This part could not be found in equippable grid side: " + side);
                return false;
            }
            UpdateGridState(mech.Vehicle.EquippableGrids[side], attachment.Grids, attachment.EquippedGrid, GridState.Active);

            mech.DisconnectFromVehicle(attachment, mech.Vehicle.IsFullGridMapEnhance);
            attachment.EquippedGrid = IxsaNia.Constants.Attachment.UnequipAxis;
            attachment.EquippedSide = EquipSide.None;
            return true;
        }

        /// <summary>
        /// Reverse of ConnectToVehicle: subtracts the energy, clears the part's cells to null,
        /// drops it from the list and removes its boosts. The side's list and map must already
        /// exist.
        /// </summary>
        public static void DisconnectFromVehicle(this PlayerMech mech, EquippableAttachment attachment, bool isFullMap = false)
        {
            var side = attachment.EquippedSide;
            mech.Vehicle.AttachmentsEnergy -= attachment.EnergyCost;
            DeployAttachmentsToGridMap(mech.EquippedAttachmentsGridMap[side], attachment, true);
            mech.EquippedAttachments[side].Remove(attachment);
            mech.RemoveEnhancements(attachment, mech.Vehicle.IsFullGridMapEnhance);

        }
        /// <summary>
        /// Writes one state into every cell of a footprint placed at roorGrid. Cells outside the
        /// map would throw, so callers pass only checked roots.
        /// </summary>
        static void UpdateGridState(GridState[,] sourceMap, GridAxis[] grids, GridAxis roorGrid, GridState state)
        {
            int count = grids.Length;
            var check = new GridAxis();
            for (int i = 0; i < count; i++)
            {
                check.X = roorGrid.X + grids[i].X;
                check.Y = roorGrid.Y + grids[i].Y;
                sourceMap[check.X, check.Y] = state;
            }
        }
        /// <summary>
        /// Writes the part, or null when isClear is true, into each cell of its footprint, based on
        /// its EquippedGrid.
        /// </summary>
        static void DeployAttachmentsToGridMap(EquippableAttachment[,] equippedGridMap, EquippableAttachment attachment, bool isClear = false)
        {
            var count = attachment.Grids.Length;
            var check = new GridAxis();
            for (int i = 0; i < count; i++)
            {
                check.X = attachment.EquippedGrid.X + attachment.Grids[i].X;
                check.Y = attachment.EquippedGrid.Y + attachment.Grids[i].Y;
                equippedGridMap[check.X, check.Y] = isClear ? null : attachment;
            }
        }
        /// <summary>
        /// Registers vehicle boosts in VehicleEnhancements and, for AttachmentEnhancer parts, adds
        /// the enhancer to the list of every cell it reaches. Reach offsets are relative to the
        /// equipped root. In full-map mode the side's start offset is added too and bounds come
        /// from the combined map; the per-side array is still created but not filled. Example: an
        /// enhancer at (2,1) with offset (1,0) reaches (3,1) on its side, or (5,1) on the full map
        /// when the side starts at (2,0).
        /// </summary>
        static void AddEnhancements(this PlayerMech mech, EquippableAttachment attachment, bool isFullMap = false)
        {
            //for vehicle's hp and speed.
            if (attachment.VehicleEnhancement != null)
            {
                if (mech.Vehicle.VehicleEnhancements == null)
                {
                    mech.Vehicle.VehicleEnhancements = new List<EquippableAttachment>();
                }
                mech.Vehicle.VehicleEnhancements.Add(attachment);
            }
            var side = attachment.EquippedSide;
            var equippedPos = attachment.EquippedGrid;

            //for other attachments.
            var enhancer = attachment as AttachmentEnhancer;
            if (enhancer != null && enhancer.AttachmentEnhancement != null)
            {
                if (mech.Vehicle.AttachmentEnhancements == null)
                {
                    mech.Vehicle.AttachmentEnhancements = new Dictionary<EquipSide, List<AttachmentEnhancer>[,]>();
                }
                var grids = mech.Vehicle.EquippableGrids[side];
                var xMax = isFullMap ? mech.Vehicle.FullMapAttachmentEnhancements.GetLength(0) : grids.GetLength(0);
                var yMax = isFullMap ? mech.Vehicle.FullMapAttachmentEnhancements.GetLength(1) : grids.GetLength(1);
                if (!mech.Vehicle.AttachmentEnhancements.ContainsKey(side))
                {
                    mech.Vehicle.AttachmentEnhancements[side] = new List<AttachmentEnhancer>[grids.GetLength(0), grids.GetLength(1)];
                }
                var count = enhancer.EnhanceGrids.Length;
                for (int i = 0; i < count; i++)
                {
                    var gird = enhancer.EnhanceGrids[i];
                    gird.X += equippedPos.X;
                    gird.Y += equippedPos.Y;
                    if (!isFullMap)
                    {
                        if (!EnhancementCalculator.IsOutOfGridMap(gird, xMax, yMax))
                        {
                            // Inactive cells get no list, so boosts never land on cells that cannot
                            // hold a part.
                            if (grids[gird.X, gird.Y] != GridState.Inactive)
                            {
                                if (mech.Vehicle.AttachmentEnhancements[side][gird.X, gird.Y] == null)
                                {
                                    mech.Vehicle.AttachmentEnhancements[side][gird.X, gird.Y] = new List<AttachmentEnhancer>();
                                }
                                mech.Vehicle.AttachmentEnhancements[side][gird.X, gird.Y].Add(enhancer);
                            }
                        }
                    }
                    else
                    {
                        gird.X += mech.Vehicle.FullMapStartGrid[side].X;
                        gird.Y += mech.Vehicle.FullMapStartGrid[side].Y;
                        // Unlike the per-side branch, this branch skips the Inactive check, because
                        // the combined grid holds no cell states.
                        if (!EnhancementCalculator.IsOutOfGridMap(gird, xMax, yMax))
                        {
                            if (mech.Vehicle.FullMapAttachmentEnhancements[gird.X, gird.Y] == null)
                            {
                                mech.Vehicle.FullMapAttachmentEnhancements[gird.X, gird.Y] = new List<AttachmentEnhancer>();
                            }
                            mech.Vehicle.FullMapAttachmentEnhancements[gird.X, gird.Y].Add(enhancer);
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Undoes AddEnhancements by walking the same cells and removing the enhancer from each
        /// list. The part's EquippedGrid, side and the mode must match those used when it was
        /// added, so it must run before those fields are reset.
        /// </summary>
        static void RemoveEnhancements(this PlayerMech mech, EquippableAttachment attachment, bool isFullMap = false)
        {
            if (attachment.VehicleEnhancement != null)
            {
                mech.Vehicle.VehicleEnhancements.Remove(attachment);
            }
            var side = attachment.EquippedSide;
            var enhancer = attachment as AttachmentEnhancer;
            if (enhancer != null && enhancer.AttachmentEnhancement != null)
            {
                var grids = mech.Vehicle.EquippableGrids[side];
                var xMax = isFullMap ? mech.Vehicle.FullMapAttachmentEnhancements.GetLength(0) : grids.GetLength(0);
                var yMax = isFullMap ? mech.Vehicle.FullMapAttachmentEnhancements.GetLength(1) : grids.GetLength(1);
                var count = enhancer.EnhanceGrids.Length;
                for (int i = 0; i < count; i++)
                {
                    var gird = enhancer.EnhanceGrids[i];
                    gird.X += enhancer.EquippedGrid.X;
                    gird.Y += enhancer.EquippedGrid.Y;
                    if (!isFullMap)
                    {
                        if (!EnhancementCalculator.IsOutOfGridMap(gird, xMax, yMax))
                        {
                            if (grids[gird.X, gird.Y] != GridState.Inactive)
                            {
                                mech.Vehicle.AttachmentEnhancements[side][gird.X, gird.Y].Remove(enhancer);
                            }
                        }
                    }
                    else
                    {
                        gird.X += mech.Vehicle.FullMapStartGrid[side].X;
                        gird.Y += mech.Vehicle.FullMapStartGrid[side].Y;
                        if (!EnhancementCalculator.IsOutOfGridMap(gird, xMax, yMax))
                        {
                            mech.Vehicle.FullMapAttachmentEnhancements[gird.X, gird.Y].Remove(enhancer);
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Collects the distinct other parts touching the given one, diagonals included. For each
        /// footprint cell it checks all eight neighbours, skips cells outside the map or Inactive,
        /// and dedupes by PlayerPartId; the part itself is excluded. Results follow footprint
        /// order, then neighbour order. The part's side must have a cell map, which
        /// ConnectToVehicle creates.
        /// </summary>
        public static EquippableAttachment[] GetSurroundAttachments(this PlayerMech mech, EquippableAttachment attachment)
        {
            var count = attachment.Grids.Length;
            HashSet<int> existParts = new HashSet<int>();
            List<EquippableAttachment> surrounds = new List<EquippableAttachment>();
            var check = new GridAxis();

            var eq = new GridAxis();
            var xMax = mech.Vehicle.EquippableGrids[attachment.EquippedSide].GetLength(0);
            var yMax = mech.Vehicle.EquippableGrids[attachment.EquippedSide].GetLength(1);
            for (int i = 0; i < count; i++)
            {
                check.X = attachment.EquippedGrid.X + attachment.Grids[i].X;
                check.Y = attachment.EquippedGrid.Y + attachment.Grids[i].Y;
                for (int j = 0; j < _surroundGrids.Length; j++)
                {
                    eq.X = check.X + _surroundGrids[j].X;
                    eq.Y = check.Y + _surroundGrids[j].Y;
                    if (!EnhancementCalculator.IsOutOfGridMap(eq, xMax, yMax))
                    {
                        if (mech.Vehicle.EquippableGrids[attachment.EquippedSide][eq.X, eq.Y] != GridState.Inactive)
                        {
                            var part = mech.EquippedAttachmentsGridMap[attachment.EquippedSide][eq.X, eq.Y];
                            if (part != null)
                            {
                                if (part.PlayerPartId != attachment.PlayerPartId && !existParts.Contains(part.PlayerPartId))
                                {
                                    surrounds.Add(part);
                                    existParts.Add(part.PlayerPartId);
                                }
                            }
                        }
                    }
                }
            }
            return surrounds.ToArray();
        }
        /// <summary>
        /// Runs EnhancementCalculator on every part of one side, against the combined map or that
        /// side's array. It then copies each part's final MaxArmor into its Status MaxHitPoint. A
        /// side with no parts returns at once. The int cast truncates, so 150.9 becomes 150.
        /// </summary>
        public static void CalculateEnhancements(this PlayerMech mech, EquipSide equipSide)
        {
            if (!mech.EquippedAttachments.ContainsKey(equipSide))
            {
                return;
            }
            if (mech.Vehicle.AttachmentEnhancements == null)
            {
                mech.Vehicle.AttachmentEnhancements = new Dictionary<EquipSide, List<AttachmentEnhancer>[,]>();
            }
            if (!mech.Vehicle.AttachmentEnhancements.ContainsKey(equipSide))
            {
                var grids = mech.Vehicle.EquippableGrids[equipSide];
                mech.Vehicle.AttachmentEnhancements[equipSide] = new List<AttachmentEnhancer>[grids.GetLength(0), grids.GetLength(1)];
            }
            var count = mech.EquippedAttachments[equipSide].Count;
            for (int i = 0; i < count; i++)
            {
                if (mech.Vehicle.IsFullGridMapEnhance)
                {
                    // Full-map mode needs FullMapStartGrid, so CalculateFullMapGrids must have
                    // run.
                    EnhancementCalculator.Cal(mech.EquippedAttachments[equipSide][i], mech.Vehicle.FullMapAttachmentEnhancements, mech.Vehicle.FullMapStartGrid[equipSide]);
                }
                else
                {
                    EnhancementCalculator.Cal(mech.EquippedAttachments[equipSide][i], mech.Vehicle.AttachmentEnhancements[equipSide]);
                }
                mech.EquippedAttachments[equipSide][i].Prefab.GetComponent<Status>().MaxHitPoint = (int)mech.EquippedAttachments[equipSide][i].EnhancedProperty.MaxArmor.FinalValue;
            }
        }
        /// <summary>
        /// Recomputes the vehicle values, then passes the final walk speed modifier to the animator
        /// parameter of the same name when a prefab is present.
        /// </summary>
        public static void CalculateVehicleEnhancements(this PlayerMech mech)
        {
            EnhancementCalculator.Cal(mech.Vehicle);
            if (mech.Vehicle.Prefab != null)
            {
                mech.Vehicle.Prefab.GetComponent<AnimatorStateHandler>().SetFloat("WalkSpeedModifier", mech.Vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue);
            }
        }
    }
}
