/*
 * Speed boost for the owning client: car-style vehicles hand off to CarControl.Boost, others scale
 * the animator's WalkSpeedModifier for the duration and then restore it, and IsUsing stays true
 * until the timer ends.
 */
using UnityEngine;
using Mech.Data;
using System.Collections;

namespace DraraVan
{
    public class SpeedUpSkill : MechSkill
    {
        private PhotonView photonView;
        private AnimatorStateHandler animatorHandler;

        private float speedupValue;

        private float originDuration;

        private float duration;
        private float timer;
        private float originSpeed;
        private float newSpeed;
        CarControl carControl;

        public override void Setup(PlayerMech playerMech, SkillDataSettings settings, bool isMainPlayer)
        {
            var speedUpSkillSettings = (SpeedUpSkillData)settings;
            photonView = GetComponent<PhotonView>();
            speedupValue = speedUpSkillSettings.SpeedUpValue;
            originDuration = speedUpSkillSettings.Duration;
            animatorHandler = GetComponent<AnimatorStateHandler>();
            // Only the Car control style gets a CarControl; every other style takes the animator
            // path.
            if (playerMech.Vehicle.SetupModel.GetComponent<VehicleDefinition>().ControlStyle == VehicleControlStyle.Car)
            {
                carControl = playerMech.Vehicle.SetupModel.GetComponent<CarControl>();
            }
            
        }

        public override void Cast(float reduceTime)
        {
            if (photonView.isMine)
            {
                IsUsing = true;
                timer = 0;
                // A negative reduceTime shortens the duration, floored at 0: 6 with -2 gives 4.
                if (reduceTime < 0)
                    duration = reduceTime + originDuration > 0 ? reduceTime + originDuration : 0;
                else
                    duration = originDuration;

                if (carControl == null)
                {
                    originSpeed = animatorHandler.GetFloat("WalkSpeedModifier");
                }
                else
                {
                    StartCoroutine(carControl.Boost(speedupValue, duration));
                }
                // Used only on the animator path: a modifier of 1 with SpeedUpValue 1.5 gives 1.5.
                newSpeed = originSpeed * speedupValue;

                if (gameObject.activeInHierarchy)
                    StartCoroutine(SpeedUp());
            }
        }

        public override void TryStopSkill()
        {
        }

        private IEnumerator SpeedUp()
        {
            if (carControl == null)
            {
                animatorHandler.SetFloat("WalkSpeedModifier", newSpeed);
            }
            // Counts frame time up to duration; Cast resets timer.
            while (timer < duration)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            // Restores the modifier read at cast time, not a fixed default.
            if (carControl == null)
            {
                animatorHandler.SetFloat("WalkSpeedModifier", originSpeed);
            }
            IsUsing = false;
        }
    }
}
