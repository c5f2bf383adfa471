using UnityEngine;

/// <summary>
/// What a projectile reports back to the weapon that fired it; the weapon works out the damage.
/// </summary>
public interface IWeaponReaction
{
    /// <summary>
    /// A direct hit on target (the struck collider's object), followed by any splash around hitPos.
    /// </summary>
    void OnHitTarget(Vector3 hitPos, GameObject target);

    /// <summary>
    /// Splash only, for a projectile that explodes without striking anything.
    /// </summary>
    void ApplySplashDamage(Vector3 hitPos);
}
