/*
 * Checks the equip rules on a bare PlayerMech, with no scene involved. Mech builds a vehicle that
 * has only a Front grid of 3 by 2 cells, and Part builds parts that accept the Front or Back side.
 * The test then makes one placement and checks that each refusal comes back with its own error
 * code.
 */
using System.Collections.Generic;
using IxsaNia;
using Mech.Data;
using UnityEngine;
using Xunit;

public class EquipRulesTests
{
    static PlayerMech Mech()
    {
        // (2,1) is set Inactive after the loop, so it is the grid's only unusable cell.
        var vehicle = ScriptableObject.CreateInstance<MechVehicle>();
        var grids = new GridState[3, 2];
        for (int x = 0; x < 3; x++)
            for (int y = 0; y < 2; y++)
                grids[x, y] = GridState.Active;
        grids[2, 1] = GridState.Inactive;
        // EquippableGrids is written through reflection and holds only the Front side, so the
        // vehicle has no Back grid.
        typeof(MechVehicle).GetProperty("EquippableGrids").SetValue(vehicle, new Dictionary<EquipSide, GridState[,]> { { EquipSide.Front, grids } });
        return new PlayerMech { Vehicle = vehicle };
    }

    static EquippableAttachment Part(params GridAxis[] cells)
    {
        var part = ScriptableObject.CreateInstance<EquippableAttachment>();
        part.Grids = cells;
        // The flags let the part accept Back, so a Back request fails only because the mech has no
        // Back grid.
        part.EquippableSide = EquipSide.Front | EquipSide.Back;
        return part;
    }

    [Fact]
    public void TakenInactiveOrOutsideCellsAndWrongSidesAreRefused()
    {
        var mech = Mech();
        Assert.True(mech.Equip(Part(new GridAxis(0, 0)), new GridAxis(0, 0), EquipSide.Front, out _));

        Assert.False(mech.Equip(Part(new GridAxis(0, 0)), new GridAxis(0, 0), EquipSide.Front, out ExoError taken));
        Assert.Equal((int)EquipErrorCode.EquipGridNotAllowed, taken.Code);
        // Read as offsets from (2,0), the part covers (2,0) and (2,1), and (2,1) is the inactive
        // cell.
        Assert.False(mech.Equip(Part(new GridAxis(0, 0), new GridAxis(0, 1)), new GridAxis(2, 0), EquipSide.Front, out ExoError inactive));
        Assert.Equal((int)EquipErrorCode.EquipGridNotAllowed, inactive.Code);
        // From (2,0), the offset (1,0) lands on x = 3, past the grid's three columns.
        Assert.False(mech.Equip(Part(new GridAxis(0, 0), new GridAxis(1, 0)), new GridAxis(2, 0), EquipSide.Front, out ExoError outside));
        Assert.Equal((int)EquipErrorCode.EquipGridNotAllowed, outside.Code);
        Assert.False(mech.Equip(Part(new GridAxis(0, 0)), new GridAxis(0, 0), EquipSide.Back, out ExoError noSide));
        Assert.Equal((int)EquipErrorCode.NonExistentEquippableSide, noSide.Code);
    }
}
