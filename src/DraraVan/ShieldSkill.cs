/*
 * Toggleable shield skill. Setup finds the shield and animator in the mech model and registers the
 * shield as an extra Status of the mech. Each Cast flips the shield on or off: it plays the
 * matching animation, swaps the main player's skill icon and scales the car's speed limit.
 */
using UnityEngine;
using Mech.Data;

namespace DraraVan
{
    public class ShieldSkill : MechSkill
    {
        private PhotonView photonView;
        private ExobotSkillControl skillControl;
        private Animator animator;
        private Sprite shieldOnIcon;
        private Sprite shieldOffIcon;

        private string shieldPath = "Mech_6Wheel/Mech_6Wheel/Mech_6Wheel_Shield";
        private string animatorPath = "Mech_6Wheel";

        private float speedMultiply;

        private bool isShieldOn;
        private CarControl carControl;
        private bool isMainPlayer;
        private float originalSpeed;

        public override void Setup(PlayerMech playerMech, SkillDataSettings settings, bool isMainPlayer)
        {
            var shieldSkillSettings = (ShieldSkillData)settings;
            this.isMainPlayer = isMainPlayer;
            speedMultiply = shieldSkillSettings.SpeedMultiply;
            var armsSetup = playerMech.Vehicle.SetupModel.GetComponent<IxsaNia.MechArmsSetup>();
            var shield = armsSetup.Spine.Find(shieldPath).GetComponent<MechShield>();
            animator = armsSetup.Spine.Find(animatorPath).GetComponent<Animator>();
            carControl = armsSetup.GetComponent<CarControl>();

            var mechInfo = GetComponent<MechInfo>();
            // The shield is appended after the existing statuses, so its index is the old length:
            // with 3 statuses it gets 3 and the array grows to 4.
            shield.Index = mechInfo.MechStatus.Length;
            shield.Owner = gameObject;
            shield.MaxHitPoint = shieldSkillSettings.MaxHitPoint;
            shield.HitPoint.Value = shield.MaxHitPoint;

            var tempStatus = new System.Collections.Generic.List<Status>(mechInfo.MechStatus);
            tempStatus.Add(shield);
            mechInfo.MechStatus = tempStatus.ToArray();
            
            photonView = GetComponent<PhotonView>();
            shieldOffIcon = shieldSkillSettings.ShieldOffIcon;
            shieldOnIcon = playerMech.Vehicle.VehicleSkill.Icon;

            // Only the owning client looks up the skill UI; Cast uses it only for the main player.
            if (photonView.isMine)
            {
                skillControl = transform.Find("Mech Control/Skill").GetComponent<ExobotSkillControl>();
            }

            // Baseline taken once; each toggle sets the limit from it, so repeated casts don't
            // compound.
            originalSpeed = carControl.SpeedLimit;
            isShieldOn = false;
        }

        public override void Cast(float reduceTime)
        {
            if (!isShieldOn)
            {
                animator.Play("EnableShield");

                if (isMainPlayer)
                {
                    skillControl.SetupSkillIcon(shieldOffIcon);
                }

                // Shield on: the limit becomes baseline × SpeedMultiply, for example 40 × 0.5 =
                // 20, and the icon now offers turning it off.
                carControl.SetupSpeedLimit(originalSpeed * speedMultiply);
            }
            else
            {
                animator.Play("DisableShield");

                if (isMainPlayer)
                {
                    skillControl.SetupSkillIcon(shieldOnIcon);
                }
                    
                carControl.SetupSpeedLimit(originalSpeed);
            }

            isShieldOn = !isShieldOn;
        }

        public override void TryStopSkill()
        {
        }
    }
}
