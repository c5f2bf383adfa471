/*
 * Prepares weapon effects and audio before the team battle scene starts, then loads that scene
 * once NPC data has arrived. Start first runs SetupWeaponFX, which walks the shared attachment
 * pool and runs SetupFX for each entry that carries a Firearm. SetupFX turns off shadows on the
 * weapon's effect prefabs and sizes the FX pool preload counts from the weapon's range, bullet
 * speed and fire rate. Once the audio manager exists, it also builds pitch-varied sound groups.
 * Only after every weapon is done does Start request the NPC list and poll the matchmaking flag
 * each frame before switching scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using GameSparks.Api.Responses;
using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DraraVan
{
    public class BattlePreloader : MonoBehaviour
    {
        /// <summary>
        /// Order matters here. Effects and sounds are pooled before the battle scene loads. The
        /// scene load waits for the NPC flag, which the callback passed to GetNpcList is expected
        /// to set; until it is true, the coroutine yields every frame.
        /// </summary>
        private IEnumerator Start()
        {
            yield return StartCoroutine(SetupWeaponFX());
            GameSparksManager.Instance.GetNpcList(MatchmakingControl.Instance.CurrentMatchId, MatchmakingControl.Instance.AddAIData);
            while (!MatchmakingControl.Instance.IsFetchedNPCData)
                yield return null;
            SceneManager.LoadScene("Exobot_Team_Battle");
        }

        private IEnumerator SetupWeaponFX()
        {
            // Weapons are handled one at a time, because each SetupFX is awaited before the next
            // one starts. Pool entries without a Firearm component are skipped.
            foreach (GameObject wpn in AttachmentPool.Instance.Pool.Values)
            {
                Firearm firearm = wpn.GetComponent<Firearm>();
                if (firearm != null)
                {
                    yield return StartCoroutine(SetupFX(firearm));
                }
            }
        }

        private IEnumerator SetupFX(Firearm weapon)
        {
            DisableShadowSettings(weapon.MuzzleFX);
            DisableShadowSettings(weapon.BulletProjectile);
            DisableShadowSettings(weapon.ImpactFX);
            DisableShadowSettings(weapon.ImpactWhiffFX);

            var hitSFXGroupName = weapon.Name + "_Hit";
            var explosionSFXGroupName = weapon.Name + "_Explosion";

            // This is how long one bullet stays alive: flight time across the full range plus the
            // despawn delay. For example, range 100, bullet speed 50 and a delay of 0.5 give 2.5
            // seconds.
            float timeToHitTarget = weapon.DesignSpec.Range / weapon.DesignSpec.BulletSpeed + weapon.DelayBulletDespawnTime;
            // FireRate is used as the seconds between shots. This counts the shots fired while one
            // bullet is still alive, times bullets per shot, plus 3. With 2.5 s alive, a fire rate
            // of 0.2 and one bullet per shot, ceil(12.5) = 13, so the count is 16.
            var FXCount = (int)Mathf.Ceil(timeToHitTarget / weapon.DesignSpec.FireRate) * weapon.DesignSpec.BulletsPerShoot + 3; // + 3 is margin for machininegun's delaying bullet despawn action
            // The per-weapon count never exceeds MaxAmmo, and the cap is applied before the
            // scaling below.
            if (FXCount > weapon.DesignSpec.MaxAmmo)
            {
                FXCount = weapon.DesignSpec.MaxAmmo;
            }

            // Continuing the example, 16 becomes ceil(16 * 18) = 288. This scaled count sizes the
            // bullet and impact pools, and it is later passed as the sound variation count, which
            // AddSFX caps at 30.
            FXCount = Mathf.CeilToInt(FXCount * 10 * 6 * 0.3f); // multiply with number of mechs and bullet prefabs, 30% of the SFX sources can create at the same time

            var muzzleDespawner = weapon.MuzzleFX.GetComponent<Despawner>();
            // This is the number of muzzle flashes alive at once: the flash's despawn delay
            // divided by the shot interval, rounded up. A delay of 0.1 with a fire rate of 0.2
            // gives 1, and this count is not scaled like FXCount. MuzzleFX must be set and carry a
            // Despawner here, whereas the other helpers accept a null effect.
            var muzzleCount = (int)Mathf.Ceil(muzzleDespawner.DespawnDelay / weapon.DesignSpec.FireRate);
            muzzleDespawner.ResetParent = true;

            AddFXToPool(weapon.BulletProjectile, FXCount);
            AddFXToPool(weapon.MuzzleFX, muzzleCount);
            AddFXToPool(weapon.ImpactFX, FXCount);
            AddFXToPool(weapon.ImpactWhiffFX, FXCount);

            // For this launcher type, the projectile prefab's JerichoMissile component is also
            // told to add its sub-missile projectile.
            if (weapon is JerichoMissileLauncher)
            {
                weapon.BulletProjectile.GetComponent<JerichoMissile>().AddSubMissileProjectile();
            }

            // Sound groups need the MasterAudio singleton, so this yields one frame at a time
            // until it exists.
            while (MasterAudio.Instance == null)
                yield return null;
            // The weapon name becomes the fire group name, and the scaled FXCount is passed as the
            // variation count.
            yield return StartCoroutine(AddSFX(weapon.Name, hitSFXGroupName, explosionSFXGroupName, weapon.FireSFX, weapon.HitSFX, weapon.ExplosionSFX, FXCount));
        }

        /// <summary>
        /// Creates each missing sound group, configures all of them and adds SFXCount clip
        /// variations to each. An empty fire group name ends the coroutine at once. The explosion
        /// group is created and touched only when an explosion clip is given.
        /// </summary>
        protected IEnumerator AddSFX(string fireSFX, string hitSFX, string explosionSFX, AudioClip fireAudioClip, AudioClip hitAudioClip, AudioClip explosionClip, int SFXCount = 3)
        {
            if (string.IsNullOrEmpty(fireSFX))
                yield break;

            if (MasterAudio.GetGroupInfo(fireSFX) == null)
            {
                // This game object only carries the DynamicSoundGroup that CreateSoundGroup
                // receives, and it is deactivated and destroyed straight after.
                var obj = new GameObject(fireSFX);
                var dsg = obj.AddComponent<DynamicSoundGroup>();
                MasterAudio.CreateSoundGroup(dsg, fireSFX, true);
                obj.SetActive(false);
                Destroy(obj);
            }

            if (MasterAudio.GetGroupInfo(hitSFX) == null)
            {
                var obj = new GameObject(hitSFX);
                var dsg = obj.AddComponent<DynamicSoundGroup>();
                MasterAudio.CreateSoundGroup(dsg, hitSFX, true);
                obj.SetActive(false);
                Destroy(obj);
            }

            if (explosionClip != null && MasterAudio.GetGroupInfo(explosionSFX) == null)
            {
                var obj = new GameObject(explosionSFX);
                var dsg = obj.AddComponent<DynamicSoundGroup>();
                MasterAudio.CreateSoundGroup(dsg, explosionSFX, true);
                obj.SetActive(false);
                Destroy(obj);
            }

            // The groups are looked up again after creation, so both new and existing groups get
            // the settings below.
            var fireGroupInfo = MasterAudio.GetGroupInfo(fireSFX);
            var hitGroupInfo = MasterAudio.GetGroupInfo(hitSFX);
            MasterAudio.AudioGroupInfo explodeGroupInfo = null;
            if (explosionClip != null)
                explodeGroupInfo = MasterAudio.GetGroupInfo(explosionSFX);

            // Every group gets the same setup: randomized variation order, fade-out when the
            // target despawns, normal variation mode, no retrigger percentage and frame-based
            // limiting.
            fireGroupInfo.Group.curVariationSequence = MasterAudioGroup.VariationSequence.Randomized;
            hitGroupInfo.Group.curVariationSequence = MasterAudioGroup.VariationSequence.Randomized;
            fireGroupInfo.Group.targetDespawnedBehavior = MasterAudioGroup.TargetDespawnedBehavior.FadeOut;
            hitGroupInfo.Group.targetDespawnedBehavior = MasterAudioGroup.TargetDespawnedBehavior.FadeOut;
            fireGroupInfo.Group.curVariationMode = MasterAudioGroup.VariationMode.Normal;
            hitGroupInfo.Group.curVariationMode = MasterAudioGroup.VariationMode.Normal;
            fireGroupInfo.Group.retriggerPercentage = 0;
            hitGroupInfo.Group.retriggerPercentage = 0;
            fireGroupInfo.Group.limitMode = MasterAudioGroup.LimitMode.FrameBased;
            hitGroupInfo.Group.limitMode = MasterAudioGroup.LimitMode.FrameBased;
            if (explosionClip != null)
            {
                explodeGroupInfo.Group.curVariationSequence = MasterAudioGroup.VariationSequence.Randomized;
                explodeGroupInfo.Group.targetDespawnedBehavior = MasterAudioGroup.TargetDespawnedBehavior.FadeOut;
                explodeGroupInfo.Group.curVariationMode = MasterAudioGroup.VariationMode.Normal;
                explodeGroupInfo.Group.retriggerPercentage = 0;
                explodeGroupInfo.Group.limitMode = MasterAudioGroup.LimitMode.FrameBased;
            }
            // At most 30 variations are added per group per call; the 288 from the example above
            // clamps to 30.
            if (SFXCount > 30)
            {
                SFXCount = 30;
            }
            for (int i = 0; i < SFXCount; ++i)
            {
                // Each variation name is the group name followed by the group's source count at
                // that moment. On a group that already exists, these variations are added to the
                // ones it has.
                MasterAudio.CreateGroupVariationFromClip(fireSFX, fireAudioClip, fireSFX + fireGroupInfo.Sources.Count, 1, 1);
                MasterAudio.CreateGroupVariationFromClip(hitSFX, hitAudioClip, hitSFX + hitGroupInfo.Sources.Count, 1, 1);
                if (explosionClip != null)
                {
                    MasterAudio.CreateGroupVariationFromClip(explosionSFX, explosionClip, explosionSFX + explodeGroupInfo.Sources.Count, 1, 1);
                }
            }

            // Every source in the group, including any added earlier, gets the same weight and a
            // random pitch between 0 and 0.3 added to the clip's own pitch.
            for (int i = 0; i < fireGroupInfo.Sources.Count; ++i)
            {
                fireGroupInfo.Sources[i].Variation.weight = SFXCount;
                fireGroupInfo.Sources[i].Variation.useRandomPitch = true;
                fireGroupInfo.Sources[i].Variation.randomPitchMode = SoundGroupVariation.RandomPitchMode.AddToClipPitch;
                fireGroupInfo.Sources[i].Variation.randomPitchMin = 0;
                fireGroupInfo.Sources[i].Variation.randomPitchMax = 0.3f;
            }
            for (int i = 0; i < hitGroupInfo.Sources.Count; ++i)
            {
                hitGroupInfo.Sources[i].Variation.weight = SFXCount;
                hitGroupInfo.Sources[i].Variation.useRandomPitch = true;
                hitGroupInfo.Sources[i].Variation.randomPitchMode = SoundGroupVariation.RandomPitchMode.AddToClipPitch;
                hitGroupInfo.Sources[i].Variation.randomPitchMin = 0;
                hitGroupInfo.Sources[i].Variation.randomPitchMax = 0.3f;
            }

            if (explosionClip != null)
            {
                for (int i = 0; i < explodeGroupInfo.Sources.Count; ++i)
                {
                    explodeGroupInfo.Sources[i].Variation.weight = SFXCount;
                    explodeGroupInfo.Sources[i].Variation.useRandomPitch = true;
                    explodeGroupInfo.Sources[i].Variation.randomPitchMode = SoundGroupVariation.RandomPitchMode.AddToClipPitch;
                    explodeGroupInfo.Sources[i].Variation.randomPitchMin = 0;
                    explodeGroupInfo.Sources[i].Variation.randomPitchMax = 0.3f;
                }
            }
            yield break;
        }

        /// <summary>
        /// A null FX is ignored. A prefab new to the FX pool gets its own PrefabPool preloaded with
        /// count instances. A prefab already there has count added to its preload amount and its
        /// preloaded status reset before the pool refreshes its preloaded instances. Prefabs shared
        /// between weapons therefore accumulate their counts.
        /// </summary>
        protected void AddFXToPool(Transform FX, int count)
        {
            if (FX != null)
            {
                PrefabPool projilePool;
                if (!PoolManager.Pools["FX"].prefabPools.ContainsKey(FX.name))
                {
                    projilePool = new PrefabPool(FX);
                    projilePool.preloadAmount = count;
                    PoolManager.Pools["FX"].CreatePrefabPool(projilePool);
                    return;
                }

                projilePool = PoolManager.Pools["FX"].GetPrefabPool(FX);
                projilePool.preloadAmount += count;
                projilePool.ResetPreloadedStatus();
                PoolManager.Pools["FX"].RefreshPreloadInstances(projilePool);
            }
        }

        /// <summary>
        /// A null transform is ignored. Otherwise shadow casting and receiving are switched off on
        /// the root renderer, on every renderer below it, and on particle system renderers
        /// throughout the hierarchy.
        /// </summary>
        private void DisableShadowSettings(Transform sources)
        {
            if (sources == null)
            {
                return;
            }

            var renderer = sources.GetComponent("Renderer") as Renderer;
            if (renderer != null)
            {
                renderer.receiveShadows = false;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            var renderers = sources.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].receiveShadows = false;
                renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            var particle = sources.GetComponent("ParticleSystem") as ParticleSystem;
            if (particle != null)
            {
                particle.GetComponent<Renderer>().receiveShadows = false;
                particle.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            DisableParticleShadowRecursively(sources);
        }

        /// <summary>
        /// Walks the whole hierarchy depth first, handling each child's descendants before the
        /// child itself, and clears shadows on the renderer of every particle system it finds.
        /// </summary>
        private void DisableParticleShadowRecursively(Transform sources)
        {
            foreach (Transform child in sources)
            {
                if (child.childCount > 0)
                {
                    DisableParticleShadowRecursively(child);
                }

                var particle = child.GetComponent("ParticleSystem") as ParticleSystem;
                if (particle != null)
                {
                    particle.GetComponent<Renderer>().receiveShadows = false;
                    particle.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
        }
    }
}
