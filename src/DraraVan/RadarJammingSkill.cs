/*
 * Radar jamming skill: casting drops the aim target and makes the mech untargetable for a
 * duration, then restores targeting. Unlike invisibility it changes no visuals, and its empty
 * TryStopSkill leaves it to run its full time.
 */
using UnityEngine;
using Mech.Data;
using System.Collections;

namespace DraraVan
{
    public class RadarJammingSkill : AntiTargetedSkill
    {
        private ExobotAimControl aimControl;
        private Targetable targetable;

        private WaitForSeconds waitForSeconds;

        private float originDuration;
        private float duration;

        public override void Setup(PlayerMech playerMech, SkillDataSettings settings, bool isMainPlayer)
        {
            var radarJammingSkillSettings = (RadarJammingSkillData)settings;
            targetable = GetComponent<Targetable>();
            aimControl = transform.Find("Mech Control/Aim").GetComponent<ExobotAimControl>();

            originDuration = radarJammingSkillSettings.Duration;
        }

        public override void Cast(float reduceTime)
        {
            IsUsing = true;

            // A negative reduceTime shortens the duration, floored at 0; a positive one is
            // ignored.
            if (reduceTime < 0)
                duration = reduceTime + originDuration > 0 ? reduceTime + originDuration : 0;
            else
                duration = originDuration;

            waitForSeconds = new WaitForSeconds(duration);

            aimControl.ForceSetTarget(null);

            targetable.IsActive = false;
            // The restore timer only starts while the object is active.
            if (gameObject.activeInHierarchy)
                StartCoroutine(DelayActiveTargetable());
        }

        public override void TryStopSkill()
        {
        }

        private IEnumerator DelayActiveTargetable()
        {
            yield return waitForSeconds;

            targetable.IsActive = true;
            IsUsing = false;
        }
    }
}
