/*
 * Maps weapon types and attachment ids to English display text. GetTypeLocalization returns a
 * label for a MechWeaponType and puts a newline inside two-word names so they break onto two
 * lines. GetDescLocalization picks a description by numeric id: exact ids inside the 10000–20000
 * weapon band, and whole bands or windows for the other attachment kinds. Both methods are static
 * and read no shared state, so they can be called in any order.
 */
using UnityEngine;
using Mech.Data;

public static class AttachmentLocalization 
{
    static EquippableAttachment attachment;

    /// <summary>
    /// Single-word types return the enum name itself as the label.
    /// </summary>
    public static string GetTypeLocalization(MechWeaponType type)
    {
        if (type == MechWeaponType.Rifle)
        {
            return MechWeaponType.Rifle.ToString();
        }
        else if (type == MechWeaponType.MachineGun)
        {
            // The newline puts each word on its own line when the label is shown, so MachineGun
            // displays as "Machine" above "Gun".
            return "Machine\nGun";
        }
        else if (type == MechWeaponType.Rocket)
        {
            return MechWeaponType.Rocket.ToString();
        }
        else if (type == MechWeaponType.FragLauncher)
        {
            return "Frag\nLauncher";
        }
        else if (type == MechWeaponType.Sniper)
        {
            return MechWeaponType.Sniper.ToString();
        }
        else if (type == MechWeaponType.Shotgun)
        {
            return MechWeaponType.Shotgun.ToString();
        }
        else if (type == MechWeaponType.Artillery)
        {
            return MechWeaponType.Artillery.ToString();
        }
        // Fallback for any enum value not matched above, so the method never returns null or an
        // empty label.
        return MechWeaponType.Rifle.ToString();
    }

    /// <summary>
    /// Every bound is exclusive on both sides. An id exactly on a band edge, such as 21000 or
    /// 22000, matches no branch and gets an empty string.
    /// </summary>
    public static string GetDescLocalization(int id)
    {
        // Only the listed ids have text in this band. An unlisted id such as 10103 leaves the
        // block without returning and reaches the empty-string return at the end.
        if (id > 10000 && id < 20000)
        {
            if (id == 10101)
            {
                return "Standard equipped weapons that are reliable and fairly accurate.Will automatically engage enemies when locked on and in-range";
            }
            if (id == 10102)
            {
                return "A more advanced version of the Auto Rifle. The Twin can deal much higher damage but has a shorter range.";
            }
            //机关枪
            if (id == 10201)
            {
                return "Electric powered loading mechanism allows the Vulcan to carry more ammo and rapidly unload them at its enemies. Accuracy is decreased compared to weapons with conventional loading systems.";
            }
            // Several pairs share identical text: 10201/10202, 10401/10402 and 10501/10502.
            if (id == 10202)
            {
                return "Electric powered loading mechanism allows the Vulcan to carry more ammo and rapidly unload them at its enemies. Accuracy is decreased compared to weapons with conventional loading systems.";
            }
            //rocket
            if (id == 10301)
            {
                return "A single shot of Hellfire missile will deploy into multiple smaller missiles after reaching altitude, dealing deadly damage to enemies within proximity. Effective only between ranges of 500m and 1100m.";
            }
            if (id == 10302)
            {
                return "Manual controlled missiles with homing abilities and will chase enemies once deployed.";
            }
            if (id == 10303)
            {
                return "Auto Missiles have homing abilities and will chase enemies once deployed.";
            }
            //FragLauncher
            if (id == 10401)
            {
                return "Launches plasma grenades that can bounce off of different surfaces. Great for attacking from difficult angles.";
            }
            if (id == 10402)
            {
                return "Launches plasma grenades that can bounce off of different surfaces. Great for attacking from difficult angles.";
            }
            if (id == 10403)
            {
                return "The short snout may look cute.But the Slug is no slouch when it comes to creating mayhem.";
            }
            //sniper
            if (id == 10501)
            {
                return "Snipers provides superior zooming capability and deals precision damage to targeted enemy parts.";
            }
            if (id == 10502)
            {
                return "Snipers provides superior zooming capability and deals precision damage to targeted enemy parts.";
            }
            //Shotgun
            if (id == 10601)
            {
                return "Shotgun fires a burst of bullets that deals massive damage at close range. ";
            }

            if (id == 10602)
            {
                return "Shotgun fires a burst of bullets that deals massive damage at close range.";
            }

        }
        else if (id > 21000 && id < 22000)
        {
            // Every id in the band gets the same text whatever the specific item, so 21005 and
            // 21999 both land here.
            return "Reactors increases the DAMAGE output of your weapons.";
        }
        else if (id > 22000 && id < 23000)
        {
            return "Several layers of composite ceramic that enhances the ARMOR of your weapons.";
        }
        else if (id > 23000 && id < 24000)
        {
            return "Container of ammunition that increases the AMMO count of your weapons.";
        }
        else if (id > 24000 && id < 25000)
        {
            return "Mechanical Spring reload system that reduces the RELOAD duration of your weapons.";
        }
        else if (id > 31000 && id < 32000)
        {
            return "Rocket powered propulsion engines that increase your vehicle's MOVE SPEED.";
        }
        else if ((id > 30100 && id < 30115) || (id > 30210 && id < 30215) || (id > 30230 && id < 30415))
        {
            // Shield ids come from three windows: 30101–30114, 30211–30214 and 30231–30414. None
            // of these overlaps the side-shield windows below.
            return "Shield provides front and back protection to your attachments.";
        }
        else if ((id > 30120 && id < 30125) || (id > 30220 && id < 30225))
        {
            // Side-shield windows are 30121–30124 and 30221–30224. They do not overlap the shield
            // windows, so swapping the order of these two branches would not change any result.
            return "Side Shield provides lateral protection to your attachments.";
        }
        // Reached for ids outside every band and for unlisted ids in the weapon band. Callers get
        // an empty string, never null.
        return string.Empty;
    }
}
