/*
 * Invisibility skill. On cast the mech drops its aim target and becomes untargetable for a
 * duration. Teammates see it with a replacement material. Opponents see that material for 0.3 s
 * before its mesh and HUD marker are hidden. The reverse runs when the timer ends or TryStopSkill
 * cuts it short.
 */
using UnityEngine;
using Mech.Data;
using SickscoreGames.HUDNavigationSystem;

namespace DraraVan
{
    public class InvisibleSkill : AntiTargetedSkill
    {
        private Targetable targetable;
        private MechMeshRendererMaterial mechMaterial;
        private ExobotAimControl aimControl;
        private HUDNavigationElement hudNavigationElement;
        private Material material;
        private WaitForSeconds waitForSeconds;
        /// <summary>
        /// Built once in Setup and reused for every 0.3 s opponent-side fade.
        /// </summary>
        private WaitForSeconds enemyEffectWaitForSeconds;
        private Coroutine visibleCoroutine;
        private Coroutine enemyCoroutine;

        private float originDuration;
        private float duration;

        private void OnDestroy()
        {
            if (visibleCoroutine != null)
                StopCoroutine(visibleCoroutine);
            if (enemyCoroutine != null)
                StopCoroutine(enemyCoroutine);
        }

        public override void Setup(PlayerMech playerMech, SkillDataSettings settings, bool isMainPlayer)
        {
            var invisibleSkillSettings = (InvisibleSkillData)settings;
            targetable = GetComponent<Targetable>();
            // Adds the material helper to the vehicle model; the other references come from fixed
            // child paths under this object.
            mechMaterial = playerMech.Vehicle.SetupModel.AddComponent<MechMeshRendererMaterial>();
            hudNavigationElement = transform.Find("HUD Element Pivot").GetComponent<HUDNavigationElement>();
            aimControl = transform.Find("Mech Control/Aim").GetComponent<ExobotAimControl>();

            material = invisibleSkillSettings.Material;
            originDuration = invisibleSkillSettings.Duration;

            if (enemyEffectWaitForSeconds == null)
                enemyEffectWaitForSeconds = new WaitForSeconds(0.3f);
        }

        public override void Cast(float reduceTime)
        {
            IsUsing = true;

            // A negative reduceTime shortens the duration, floored at 0, and a positive one is
            // ignored: duration 8 with -3 gives 5, and with -10 gives 0.
            if(reduceTime < 0)
                duration = reduceTime + originDuration > 0 ? reduceTime + originDuration : 0;
            else
                duration = originDuration;

            // Recreated on each cast because the duration can change between casts.
            waitForSeconds = new WaitForSeconds(duration);

            aimControl.ForceSetTarget(null);

            targetable.IsActive = false;
            IsInVisable(true);

            // Unity can't start a coroutine on an inactive object, so the timer only starts while
            // active.
            if(gameObject.activeInHierarchy)
                visibleCoroutine = StartCoroutine(Visible());
        }

        public override void TryStopSkill()
        {
            if(visibleCoroutine != null)
            {
                StopCoroutine(visibleCoroutine);
                targetable.IsActive = true;
                IsInVisable(false);
                IsUsing = false;
            }
        }

        private System.Collections.IEnumerator Visible()
        {
            yield return waitForSeconds;

            targetable.IsActive = true;
            IsInVisable(false);
            visibleCoroutine = null;

            IsUsing = false;
        }

        private void IsInVisable(bool inVisible)
        {
            // Compares the mech's team with the local player's Team property, so each client picks
            // the effect from its own side.
            if(targetable.Team == (int)PhotonNetwork.player.CustomProperties["Team"])
            {
                if (inVisible)
                {
                    mechMaterial.ReplaceMaterial(material);
                }
                else
                {
                    mechMaterial.RevertMaterial();
                }
            }
            else
            {
                // A pending fade is stopped first, so a quick hide then show can't let the older
                // coroutine finish after the newer one.
                if(enemyCoroutine != null)
                    StopCoroutine(enemyCoroutine);

                if(inVisible)
                    enemyCoroutine = StartCoroutine(DelayInVisible());
                else
                    enemyCoroutine = StartCoroutine(DelayVisible());
            }
        }

        /// <summary>
        /// Opponent side: show the material for 0.3 s, then restore it and hide both mesh and HUD
        /// marker.
        /// </summary>
        private System.Collections.IEnumerator DelayInVisible()
        {
            mechMaterial.ReplaceMaterial(material);
            yield return enemyEffectWaitForSeconds;
            mechMaterial.RevertMaterial();
            mechMaterial.EnableMeshRenderer(false);
            hudNavigationElement.IsActive = false;
            enemyCoroutine = null;
        }

        /// <summary>
        /// Shows the mesh with the material at once, then after 0.3 s restores the normal look and
        /// the HUD marker.
        /// </summary>
        private System.Collections.IEnumerator DelayVisible()
        {
            mechMaterial.ReplaceMaterial(material);
            mechMaterial.EnableMeshRenderer(true);
            yield return enemyEffectWaitForSeconds;
            mechMaterial.RevertMaterial();
            hudNavigationElement.IsActive = true;
            enemyCoroutine = null;
        }
    }
}
