using System;

namespace Mech.Data
{
    /// <summary>
    /// Serializable grid states: Inactive, Active, PendingToUse and Using.
    /// </summary>
    [Serializable]
    public enum GridState
    {
        Inactive,
        Active,
        PendingToUse,
        Using
    }
}
