using System;

namespace Mech.Data
{
	/// <summary>
	/// Sides are bit flags: Front|Left gives 1|4 = 5.
	/// </summary>
	[Flags]
	public enum EquipSide
	{
		None = 0,
		Front = 1 << 0,
		Back = 1 << 1,
		Left = 1 << 2,
		Right = 1 << 3,
	}

	/// <summary>
	/// Error codes that report why equipping a part failed.
	/// </summary>
	public enum EquipErrorCode
	{
		NoWorkingGrids,
		NotOnWorkingGridsSide,
		EquipGridNotAllowed,
		NonExistentEquippableSide,
		WrongEquipSide,
		NonExistentEquippedSide,
		PartNotFoundInEquippableGrids,
		PartIsUsing,
	}
}
