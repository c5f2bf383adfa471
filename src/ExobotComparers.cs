/*
 * Shared equality comparers for dictionary and set keys: EquipSide values compare with == and hash
 * by their int cast, ints hash to themselves, and strings use ordinal matching with or without
 * case.
 */
using System.Collections.Generic;
using System;

public class ExobotComparers
{
	/// <summary>
	/// Static instances let collections reuse one comparer instead of creating their own.
	/// </summary>
	public static EquipSideComparer EquipSide = new EquipSideComparer();
	public static IntComparer Integer = new IntComparer();
	public static StringComparer String = StringComparer.Ordinal;
	public static StringComparer StringIgnoreCase = StringComparer.OrdinalIgnoreCase;
}

public class EquipSideComparer : IEqualityComparer<Mech.Data.EquipSide>
{
	public bool Equals(Mech.Data.EquipSide x, Mech.Data.EquipSide y)
	{
		return x == y;
	}

	public int GetHashCode(Mech.Data.EquipSide x)
	{
		return (int)x;
	}
}

public class IntComparer : IEqualityComparer<int>
{
	public bool Equals(int x, int y)
	{
		return x == y;
	}

	public int GetHashCode(int x)
	{
		return x;
	}
}
