using UnityEngine;

namespace DraraVan
{
    /// <summary>
    /// Marks a mech root whose renderers take the rim colour effect. CombatDamageHandler only
    /// looks it up per target; nothing reads members from it.
    /// </summary>
    public class RimColorFXControl : MonoBehaviour
    {
    }
}
