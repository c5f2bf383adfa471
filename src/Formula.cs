/*
 * Turns an upgrade level into a stat or cost value by one of five curves chosen by id, and gives a
 * damage-per-second figure for attacks. Every curve returns max once nextLevel reaches maxLevel.
 * Below that, curves 1 and 2 rise from min toward max, while curves 3 to 5 grow min geometrically
 * and use max only as the value at the cap. Results go through Math.Round, which rounds halves to
 * the even neighbour.
 */
using UnityEngine;
using System;

public static class Formula
{
    public static float Calculation(int id, int nextLevel, int maxLevel, float max, float min)
    {
        if (id == 1)
        {
            return CalFormula1(nextLevel, maxLevel, max, min);
        }
        else if (id == 2)
        {
            return CalFormula2(nextLevel, maxLevel, max, min);
        }
        else if (id == 3)
        {
            return CalFormula3(nextLevel, maxLevel, max, min);
        }
        else if (id == 4)
        {
            return CalFormula4(nextLevel, maxLevel, max, min);
        }
        else if (id == 5)
        {
            return CalFormula5(nextLevel, maxLevel, max, min);
        }
        else
        {
            // An unknown id is logged and then falls through to curve 1.
            Debug.LogWarning("Invalid Formula Id: " + id);
        }
        return CalFormula1(nextLevel, maxLevel, max, min);
    }

    /// <summary>
    /// form attack dps
    /// </summary>
    public static int CalculationAttack(float damage, int ammo, float firerate, float reloadtime)
    {
        // Half of damage is always kept and the other half is scaled by ammo / (ammo * firerate +
        // reloadtime); damage 100, ammo 10, firerate 0.1, reloadtime 1 gives 10 / 2 = 5, so 100 *
        // (2.5 + 0.5) = 300.
        return (int)Math.Round(damage * ((ammo / (ammo * firerate + reloadtime)) * 0.5f + 0.5f), 0);
    }

    /// <summary>
    /// 1 == general upgrade curve.
    /// </summary>
    static float CalFormula1(int nextLevel, int maxLevel, float max, float min)
    {
        if (nextLevel >= maxLevel)
        {
            return max;
        }
        else
        {
            // Level 1 gives min; level 6 of 11 with min 10 and max 110 gives 0.5^1.7 ≈ 0.308, so
            // 10 + 30.8 rounds to 41.
            return (float)Math.Round(min + (Mathf.Pow(((float)(nextLevel - 1) / (float)(maxLevel - 1)), 1.7f) * (max - min)), 0);
        }
    }

    /// <summary>
    /// 2 == hp upgrade curve
    /// </summary>
    static float CalFormula2(int nextLevel, int maxLevel, float max, float min)
    {
        if (nextLevel >= maxLevel)
        {
            return max;
        }
        else
        {
            // Straight line from min at level 1; level 6 of 11 with min 10 and max 110 gives 60.
            return (float)Math.Round((((float)(nextLevel - 1) / (float)(maxLevel - 1)) * (max - min)) + min, 0);
        }
    }

    /// <summary>
    /// 3 == fast for recharge, cooldown
    /// </summary>
    static float CalFormula3(int nextLevel, int maxLevel, float max, float min)
    {
        if (nextLevel >= maxLevel)
        {
            return max;
        }
        else
        {
            // Grows about 11.9% per level from min without using max; level 3 with min 100 gives
            // 1.119^2 * 100 ≈ 125.
            return (float)Math.Round(Math.Pow(1.119, (nextLevel - 1)) * min, 0);
        }
    }

    /// <summary>
    /// 4 == fast to slow for Inventor cost.
    /// </summary>
    static float CalFormula4(int nextLevel, int maxLevel, float max, float min)
    {
        if (nextLevel >= maxLevel)
        {
            return max;
        }
        else
        {
            // Grows about 7.2% per level and is rounded to the nearest multiple of 25; level 3
            // with min 1000 gives 1149.2, which becomes 1150.
            return (float)Math.Round(Math.Pow(1.072, (nextLevel - 1)) * min / 25, 0) * 25;
        }
    }

    /// <summary>
    /// 5 == cost formula
    /// </summary>
    static float CalFormula5(int nextLevel, int maxLevel, float max, float min)
    {
        if (nextLevel >= maxLevel)
        {
            return max;
        }
        else
        {
            // Same growth as curve 4 but rounded to the nearest 1000; level 11 with min 10000
            // gives about 20043, so 20000.
            return (float)Math.Round(Math.Pow(1.072, (nextLevel - 1)) * min / 1000, 0) * 1000;
        }
    }
}
