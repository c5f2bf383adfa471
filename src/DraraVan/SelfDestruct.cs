/*
 * Runs a mech's self-destruct: a charge effect, a timed explosion, area damage, break-apart
 * physics for model pieces, and the follow-up for the destroyed pilot. Action starts the
 * PlaySelfDestructFX coroutine, restarting it if one is running, and Stop cancels it and halts the
 * charge particles. The coroutine freezes movement, waits 2.3 s, marks the entity dead, throws its
 * DestructPlaceHolder pieces through AddExplosionForce, lets only the master client apply area
 * damage, and after 6 s chooses between game over, a leave button, a new mech selection or an AI
 * respawn before the owner destroys the networked object. DestructAttachment is static and shares
 * the layer index set in Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Mech;
using UnityEngine.AI;
using BehaviorDesigner.Runtime;
using DarkTonic.MasterAudio;

namespace DraraVan
{
    public class SelfDestruct : MonoBehaviour
    {
        [SerializeField]
        Transform FXRoot;
        [SerializeField]
        GameObject selfDestructChargeFX;
        [SerializeField]
        GameObject selfDestructFX;
        [SerializeField]
        LayerMask explosionDetectLayer;
        [SerializeField]
        float explosionRadious = 57f;

        CombatDamageHandler damageHandler;
        MechInfo mechInfo;
        MechMovement mechMovement;
        PhotonView photonView;
        Coroutine destructCoroutine;
        /// <summary>
        /// chargeParticles is filled right after chargeFX is created, so a non-null chargeFX means
        /// the array exists.
        /// </summary>
        GameObject chargeFX;
        ParticleSystem[] chargeParticles;
        Targetable targetable;

        /// <summary>
        /// Static so DestructAttachment can use it without an instance; it holds 0 until some
        /// SelfDestruct has run Awake.
        /// </summary>
        private static int destructLayer;

        void Awake()
        {
            damageHandler = GetComponent<CombatDamageHandler>();
            mechInfo = GetComponent<MechInfo>();
            // Requires a child at Mech Control/Movement with a MechMovement; without it, Find
            // returns null and the GetComponent call throws.
            mechMovement = transform.Find("Mech Control/Movement").GetComponent<MechMovement>();
            photonView = GetComponent<PhotonView>();
            targetable = GetComponent<Targetable>();

            destructLayer = LayerMask.NameToLayer("AntiStuck");
        }

        /// <summary>
        /// timePassed fast-forwards the charge particles; a running sequence is stopped first, so
        /// only one runs at a time.
        /// </summary>
        public void Action(double timePassed)
        {
            if (destructCoroutine != null)
            {
                StopCoroutine(destructCoroutine);
            }
            destructCoroutine = StartCoroutine(PlaySelfDestructFX(timePassed));
            // AI mechs lose navigation and behaviour-tree control so they stay still during the
            // charge.
            if (mechInfo.IsControlledAI)
            {
                GetComponent<NavMeshAgent>().enabled = false;
                GetComponent<BehaviorTree>().enabled = false;
            }
        }

        /// <summary>
        /// Halts the coroutine and the charge particles but leaves chargeFX in place; steps the
        /// coroutine has already run are not undone.
        /// </summary>
        public void Stop()
        {
            if (destructCoroutine != null)
            {
                StopCoroutine(destructCoroutine);
            }
            if (chargeFX != null)
            {
                for (int i = 0; i < chargeParticles.Length; i++)
                {
                    chargeParticles[i].Stop();
                }
            }
        }

        IEnumerator PlaySelfDestructFX(double timePassed)
        {
            CameraController cameraControl = null;
            if (mechInfo.IsMainPlayer)
            {
                cameraControl = Camera.main.GetComponent<CameraController>();
                cameraControl.desiredDistance = 50f;
                NWH.VehiclePhysics.VehicleController vehicleController = mechInfo.Definition.GetComponent<NWH.VehiclePhysics.VehicleController>();
                if (vehicleController != null)
                {
                    vehicleController.Active = false;
                }
            }
            mechMovement.SetMovable(false);
            MasterAudio.PlaySound3DAtVector3AndForget("DestructCharge", FXRoot.position, 1f);
            // Captured before the wait; the explosion sound plays here later, while the explosion
            // effect uses FXRoot's position at that moment.
            Vector3 FXRootPosition = FXRoot.position;
            // Raised by half the mech's height and parented to this object, so it is destroyed
            // along with it.
            chargeFX = Instantiate(selfDestructChargeFX, FXRootPosition + new Vector3(0f, mechInfo.Definition.Size.y * 0.5f, 0f), FXRoot.rotation, transform);
            chargeParticles = chargeFX.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < chargeParticles.Length; i++)
            {
                // Starts each particle system timePassed seconds in; 0.5 begins the charge half a
                // second into its playback.
                chargeParticles[i].time = (float)timePassed;
            }
            yield return new WaitForSeconds(2.3f);
            mechMovement.ForceEnableRootMotion(false);
            GetComponent<Animator>().enabled = false;
            mechMovement.enabled = false;
            SpaceEntityStatus status = GetComponent<SpaceEntityStatus>();
            // Hit points are read before being forced to 1; this saved value sets the blast
            // damage.
            int finalHitPoint = status.HitPoint.Value;
            status.HitPoint.Value = 1;
            status.IsDead = true;
            // Unparented so the explosion effect outlives this object.
            Instantiate(selfDestructFX, FXRoot.position, FXRoot.rotation, null);
            MasterAudio.PlaySound3DAtVector3AndForget("VehicleExplosion", FXRootPosition, 1f);
            yield return new WaitForSeconds(0.1f);
            if (mechInfo.IsMainPlayer && cameraControl != null)
            {
                cameraControl.SetupTarget(null);
            }
            // A radius of 0 gives every piece the full 1200 force regardless of distance.
            AddExplosionForce(1200f, 0f);
            if (PhotonNetwork.isMasterClient)
            {
                ProcessExplosionDamage(finalHitPoint);
            }
            // Marks the mech the pilot is operating as destroyed, then ANDs the flags of all the
            // pilot's mechs.
            mechInfo.Data.Mechs[mechInfo.Data.PilotData.OperatingVehicleIndex].IsDestroyed = true;
            bool isAllDestroyed = true;
            for (int i = 0; i < mechInfo.Data.Mechs.Length; i++)
            {
                isAllDestroyed &= mechInfo.Data.Mechs[i].IsDestroyed;
            }
            yield return new WaitForSeconds(6f);
            if (isAllDestroyed)
            {
                // Game over is sent only by the master and only when the whole team is reported
                // destroyed; otherwise the local player gets the leave button.
                if (PhotonNetwork.isMasterClient && BattleEndUIControl.Instance.IsAllTeammatesDestroyed(mechInfo.Data.Team))
                {
                    // Passes the other team's index (team 0 passes 1, any other team passes 0);
                    // AllBuffered also delivers it to players who join later.
                    TeamBattleScoreControl.Instance.photonView.RPC("GameOver", PhotonTargets.AllBuffered, mechInfo.Data.Team == 0 ? 1 : 0, BattleEndUIControl.ResultType.EliminatedEnemies);
                }
                else if (mechInfo.IsMainPlayer)
                {
                    BattleEndUIControl.Instance.DisplayLeaveBattleButton(true);
                }
            }
            else if (mechInfo.IsMainPlayer)
            {
                if (Camera.main != null)
                {
                    Camera.main.GetComponent<AudioListener>().enabled = true;
                }
                MechSelectionControl.Instance.OpenPanel(10, 0.5f);
            }
            else if (mechInfo.IsControlledAI)
            {
                AIControlCenter.Instance.SpawnRemainAIEntiy(mechInfo.PilotId);
            }
            // Only the owning client may destroy the networked object.
            if (photonView != null && photonView.isMine)
            {
                PhotonNetwork.Destroy(photonView);
            }
        }

        public void AddAttachmentsExplosion(float explosionForce)
        {
            ExtraAIControl extraAIControl = GetComponent<ExtraAIControl>();
            if (extraAIControl != null)
            {
                extraAIControl.enabled = false;
            }
            for (int i = 0; i < mechInfo.MechStatus.Length; i++)
            {
                // The body's SpaceEntityStatus is skipped and every other status is detached as a
                // piece; the is-test is false for null, so the following null check still guards
                // the access.
                if (mechInfo.MechStatus[i] is SpaceEntityStatus == false
                    && mechInfo.MechStatus[i] != null
                    && mechInfo.MechStatus[i].gameObject != null)
                {
                    DestructAttachment(mechInfo.MechStatus[i].gameObject, explosionForce, FXRoot.position);
                }
            }
        }

        public static void DestructAttachment(GameObject target, float force, Vector3 position)
        {
            target.layer = destructLayer;
            // Each component below is reused if present and added otherwise, so repeated calls on
            // one object add no duplicates.
            Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();
            if (targetRigidbody == null)
            {
                targetRigidbody = target.AddComponent<Rigidbody>();
            }
            // Built-in gravity is off; ManualGravity drives the body instead, with GravityScaler
            // 2.
            targetRigidbody.useGravity = false;
            ManualGravity manualGravity = target.GetComponent<ManualGravity>();
            if (manualGravity == null)
            {
                manualGravity = target.AddComponent<ManualGravity>();
            }
            manualGravity.Target = targetRigidbody;
            manualGravity.GravityScaler = 2f;
            SphereCollider sphereCollider = target.GetComponent<SphereCollider>();
            if (sphereCollider != null)
            {
                sphereCollider.enabled = true;
            }
            BoxCollider boxCollider = target.GetComponent<BoxCollider>();
            if (boxCollider == null)
            {
                target.gameObject.AddComponent<BoxCollider>();
            }
            else
            {
                boxCollider.enabled = true;
            }
            Status status = target.GetComponent<Status>();
            if (status != null)
            {
                status.IsDead = true;
            }
            AutoDestroy autoDestroy = target.GetComponent<AutoDestroy>();
            if (autoDestroy == null)
            {
                autoDestroy = target.gameObject.AddComponent<AutoDestroy>();
            }
            // The piece is unparented so it moves independently of the mech.
            autoDestroy.DeathTimer = 6f;
            target.transform.parent = null;
            // Reseeds Unity's shared random state from the current millisecond, 0 to 999, before
            // picking the blast origin.
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            if (force > 0f)
            {
                // The origin is a random point within 10 units of position; radius 0 applies full
                // force at any distance, and the upwards modifier of 3 tilts the push upward.
                targetRigidbody.AddExplosionForce(force, position + UnityEngine.Random.insideUnitSphere * 10f, 0f, 3f);
            }
        }

        public void AddExplosionForce(float explosionForce, float radius)
        {
            ExtraAIControl extraAIControl = GetComponent<ExtraAIControl>();
            if (extraAIControl != null)
            {
                extraAIControl.enabled = false;
            }
            Rigidbody rb = GetComponent<Rigidbody>();
            // The body itself is frozen as kinematic, so only the detached pieces move.
            rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rb.isKinematic = true;
            DestructPlaceHolder[] placeHolders = mechMovement.Vehicle.SetupModel.GetComponentsInChildren<DestructPlaceHolder>();
            int antiStuckLayer = LayerMask.NameToLayer("AntiStuck");
            for (int i = 0; i < placeHolders.Length; i++)
            {
                placeHolders[i].gameObject.layer = antiStuckLayer;
                Rigidbody targetRigidbody = placeHolders[i].gameObject.GetComponent<Rigidbody>();
                if (targetRigidbody == null)
                {
                    targetRigidbody = placeHolders[i].gameObject.AddComponent<Rigidbody>();
                }
                targetRigidbody.useGravity = false;
                
                // Unlike DestructAttachment, ManualGravity and AutoDestroy are always added here,
                // not reused.
                ManualGravity manualGravity = placeHolders[i].gameObject.AddComponent<ManualGravity>();
                manualGravity.Target = targetRigidbody;
                manualGravity.GravityScaler = 2f;
                SphereCollider sphereCollider = placeHolders[i].GetComponent<SphereCollider>();
                if (sphereCollider != null)
                {
                    sphereCollider.enabled = true;
                }
                BoxCollider boxCollider = placeHolders[i].GetComponent<BoxCollider>();
                if (boxCollider == null)
                {
                    boxCollider = placeHolders[i].gameObject.AddComponent<BoxCollider>();
                }
                else
                {
                    boxCollider.enabled = true;
                }
                Status status = placeHolders[i].GetComponent<Status>();
                if (status != null)
                {
                    status.IsDead = true;
                }
                AutoDestroy autoDestroy = placeHolders[i].gameObject.AddComponent<AutoDestroy>();
                autoDestroy.DeathTimer = 6f;
                placeHolders[i].transform.parent = null;
                UnityEngine.Random.InitState(DateTime.Now.Millisecond);
                if (explosionForce > 0f)
                {
                    // Uses the same random origin within 10 units of FXRoot, with the caller's
                    // radius.
                    targetRigidbody.AddExplosionForce(explosionForce, FXRoot.position + UnityEngine.Random.insideUnitSphere * 10f, radius, 3f);
                }
            }
        }

        void ProcessExplosionDamage(int finalHitPoint)
        {
            Collider[] colliders = Physics.OverlapSphere(FXRoot.position, explosionRadious, explosionDetectLayer);
            for (int i = 0; i < colliders.Length; i++)
            {
                Status s = null;
                // Vehicle colliders resolve to their setup's Status; other colliders use their
                // own.
                VehicleSetupInfo vehicleSetupInfo = colliders[i].GetComponent<VehicleSetupInfo>();
                if (vehicleSetupInfo == null)
                {
                    s = colliders[i].GetComponent<Status>();
                }
                else
                {
                    s = vehicleSetupInfo.Status;
                }
                // Skips dead targets, ownerless ones, this mech's own parts and anything on the
                // same team; every owner reaching the team test must carry a Targetable.
                if (s != null &&
                    s.IsDead == false &&
                    s.Owner != null &&
                    s.Owner != gameObject &&
                    targetable.Team != s.Owner.GetComponent<Targetable>().Team)
                {
                    // Bodies take half and attachments a quarter of the saved hit points, scaled
                    // linearly by distance: with 1000 hit points, a body 28.5 units away on radius
                    // 57 takes 1000 × 0.5 × 0.5 = 250, and an attachment there takes 125.
                    float damageMultiplier = s is SpaceEntityStatus ? 0.5f : 0.25f;
                    int damage = (int)(finalHitPoint * damageMultiplier * (1f - Vector3.Distance(colliders[i].transform.position, FXRoot.position) / explosionRadious));
                    // Each overlapping collider of the same target makes its own ApplyDamage call.
                    damageHandler.ApplyDamage(colliders[i].transform.position, colliders[i].gameObject, damage, s.Index);
                }
            }
        }
    }
}
