/*
 * Runs a sniper scope mode for a rifle. Pressing the ability button zooms the main camera to a
 * field of view of 10 over about 0.2 seconds. It also swaps the normal aim icon for a scope, hides
 * the movement joystick and wires shared on-screen fire and cancel buttons to this instance. While
 * scoped, each frame draws a laser from the muzzle toward the gun's aim point, and the
 * screen-centre mark turns red when the laser hits a mech on another team. A second press, the
 * cancel button, a reload or destruction calls Reset, which zooms back to the stored default field
 * of view and restores the UI. FOV transitions run as coroutines on the owning
 * WeaponStatusHandler.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Unity.Collections;

namespace DraraVan
{
    [Serializable]
    public class SniperAbility : WeaponSpecialAbility
    {
        private Camera mainCamera;
        private CameraController cameraControl;
        private ExobotGunControl gunControl;

        private Image sniperAimIcon;
        private AimIconControl aimIconControl;

        private float defaultFOV;
        private Coroutine FOVSetJob;

        private GameObject destructButton;

        private bool isOnScope;
        private bool isAiming;

        private EventTrigger cancelEventTrigger;
        private EventTrigger.Entry cancelEventEntry;

        private EventTrigger fireEventTrigger;
        private EventTrigger.Entry fireEventEntry;

        private GameObject joystick;

        private LineRenderer laser;
        private Transform muzzle;

        private int laserDetectLayer;

        private MechInfo mechInfo;

        private Image screenCenter;

        private NativeArray<RaycastHit> results;

        private NativeArray<RaycastCommand> commands;

        protected override void Init()
        {
            mainCamera = Camera.main;
            // The starting field of view is captured once; SetFOV treats any target equal to it as
            // leaving the scope.
            defaultFOV = mainCamera.fieldOfView;
            cameraControl = mainCamera.GetComponent<CameraController>();
            gunControl = weapon.Owner.Find("Mech Control/Gun").GetComponent<ExobotGunControl>();

            var mainUITransform = GameObject.FindWithTag("Main UI").transform;
            sniperAimIcon = mainUITransform.Find("Canvas/Aim Icon/Sniper Scope").GetComponent<Image>();
            aimIconControl = mainUITransform.Find("Canvas/Aim Icon").GetComponent<AimIconControl>();

            cancelEventTrigger = mainUITransform.Find("Canvas/Special Ability Cancel Button").GetComponent<EventTrigger>();
            fireEventTrigger = mainUITransform.Find("Canvas/Special Ability Fire Button").GetComponent<EventTrigger>();

            screenCenter = mainUITransform.Find("Canvas/Screen Center").GetComponent<Image>();

            var joystickUItransform = GameObject.FindWithTag("Joystick UI").transform;
            joystick = joystickUItransform.Find("Canvas/Ultimate Joystick Movement/Joystick").gameObject;

            cancelEventEntry = new EventTrigger.Entry();
            cancelEventEntry.eventID = EventTriggerType.PointerDown;
            cancelEventEntry.callback.AddListener((eventData) => {
                Reset();
            });

            fireEventEntry = new EventTrigger.Entry();
            fireEventEntry.eventID = EventTriggerType.PointerDown;
            // The fire button shoots and then stops one frame later, so each press gives a single
            // shot rather than a held stream.
            fireEventEntry.callback.AddListener((eventData) => {
                weapon.StartShoot();
                buttonHandler.StartCoroutine(DelayStopShoot());
            });

            // Init needs the weapon to be a Rifle; the cast throws if it is not.
            laser = ((Rifle)weapon).Laser;
            muzzle = weapon.GetMuzzleTransform();

            // Bitmask of four layers; the laser raycast only stops on colliders in these layers.
            laserDetectLayer = 1 << LayerMask.NameToLayer("Environment") | 1 << LayerMask.NameToLayer("Ground")
                                | 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("AntiStuck");
        }

        public override void OnUpdate()
        {
            if (isOnScope)
            {
                EnableLaser(true);
            }
        }

        public override void OnButtonDown()
        {
            // Presses are ignored while this button is unavailable, for example while another
            // button holds the highlight.
            if (!buttonHandler.IsAvailable)
            {
                return;
            }

            if (!isOnScope)
            {
                WeaponTypeGenerator.Instance.SetButtonHighlight(buttonIndex);

                // Stopping the running transition first keeps two coroutines from writing
                // fieldOfView at the same time.
                if (FOVSetJob != null) buttonHandler.StopCoroutine(FOVSetJob);
                FOVSetJob = buttonHandler.StartCoroutine(SetFOV(10f));

                // Only slot 0 of each shared trigger is used. The first scope adds the entries,
                // and later ones overwrite slot 0, so the buttons always call the ability that
                // scoped last.
                if (cancelEventTrigger.triggers.Count == 0)
                {
                    cancelEventTrigger.triggers.Add(cancelEventEntry);
                    fireEventTrigger.triggers.Add(fireEventEntry);
                }
                else
                {
                    cancelEventTrigger.triggers[0] = cancelEventEntry;
                    fireEventTrigger.triggers[0] = fireEventEntry;
                }
            }
            else
            {
                // A press while scoped exits the scope.
                Reset();
            }
        }

        public override void OnButtonUp()
        {
        }

        public override void OnDestroy()
        {
            Reset();

            if (!joystick.activeSelf)
            {
                joystick.SetActive(true);
            }
        }

        public override void Reset()
        {
            WeaponTypeGenerator.Instance.ResetAllButtons();

            // The zoom-out itself is started inside ReturnToNormalCamera as a separate coroutine,
            // so the wrapper's 0.2 second wait delays nothing.
            buttonHandler.StartCoroutine(ReturnToNormalCamera());
        }

        private IEnumerator ReturnToNormalCamera()
        {
            if (FOVSetJob != null) buttonHandler.StopCoroutine(FOVSetJob);
            FOVSetJob = buttonHandler.StartCoroutine(SetFOV(defaultFOV));

            yield return new WaitForSeconds(0.2f);
        }

        private IEnumerator SetFOV(float fov)
        {
            // isOnScope changes when the transition starts, so laser updates in OnUpdate begin as
            // soon as zoom-in starts and stop as soon as zoom-out starts.
            isOnScope = fov != defaultFOV;

            if (isOnScope)
            {
                // The UI swap runs only when the scope icon is hidden, so a zoom-in that repeats
                // while scoped skips it.
                if (!sniperAimIcon.gameObject.activeSelf)
                {
                    cameraControl.SetMode(CameraMode.Switching);

                    aimIconControl.UIComponent.gameObject.SetActive(false);
                    sniperAimIcon.gameObject.SetActive(true);

                    joystick.SetActive(false);
                }
            }

            float lerpMultiplier = 0f;
            Color aimIconColor = sniperAimIcon.color; aimIconColor.a = 0f;

            while (lerpMultiplier < 1f)
            {
                lerpMultiplier += Time.deltaTime * 5f; // 0.2s

                // Each frame lerps from the current FOV, not the starting one, so the zoom eases.
                // At 60 fps the multiplier first reaches 0.083, which moves the FOV from 60 to
                // about 55.8. The final step has a multiplier of 1 or more, which lands exactly on
                // the target.
                mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, fov, lerpMultiplier);

                // In the second half of the transition the scope icon fades in when zooming in and
                // out when zooming out. The target's renderers are hidden while scoped and shown
                // again on exit. Alpha always starts from 0 here.
                if (isOnScope && lerpMultiplier >= 0.5f)
                {
                    aimIconColor.a = Mathf.Lerp(aimIconColor.a, 1f, lerpMultiplier);

                    cameraControl.EnableTargetRenderers(false);
                }
                else if (lerpMultiplier >= 0.5f)
                {
                    aimIconColor.a = Mathf.Lerp(aimIconColor.a, 0f, lerpMultiplier);

                    cameraControl.EnableTargetRenderers(true);
                }

                sniperAimIcon.color = aimIconColor;

                yield return null;
            }

            // Once the transition finishes, the scoped state shows the fire and cancel buttons.
            // Leaving the scope restores the aim icon, camera mode, joystick and laser.
            if (isOnScope)
            {
                cameraControl.SetMode(CameraMode.Sniper);

                cancelEventTrigger.gameObject.SetActive(true);
                fireEventTrigger.gameObject.SetActive(true);
            }
            else
            {
                sniperAimIcon.gameObject.SetActive(false);
                aimIconControl.UIComponent.gameObject.SetActive(true);

                cameraControl.SetMode(CameraMode.Normal);

                cancelEventTrigger.gameObject.SetActive(false);
                fireEventTrigger.gameObject.SetActive(false);

                joystick.SetActive(true);

                EnableLaser(false);
            }
        }

        private void EnableLaser(bool enable)
        {
            if (enable)
            {
                // The first call only caches the owner's MechInfo and skips drawing for that
                // frame.
                if (mechInfo == null)
                {
                    mechInfo = weapon.GetMechInfo();
                    return;
                }

                laser.SetPosition(0, muzzle.position);

                Vector3 direction = gunControl.Aim.Position - muzzle.position;
                RaycastHit detectHit;

                // The ray is exactly as long as the distance to the aim point, so anything beyond
                // it is ignored. On a miss, detectHit keeps its default value with a null
                // collider.
                Physics.Raycast(muzzle.position, direction, out detectHit, direction.magnitude, laserDetectLayer);

                if (detectHit.collider != null)
                {
                    var info = detectHit.transform.GetComponent<MechInfo>();
                    // Red is used only when the hit object itself carries a MechInfo from another
                    // team; teammates and scenery give white.
                    if (info != null && info.Data.Team != mechInfo.Data.Team)
                    {
                        // The colour is written only when it changes.
                        if (screenCenter.color != Color.red)
                        {
                            screenCenter.color = Color.red;
                        }
                    }
                    else if (screenCenter.color != Color.white)
                    {
                        screenCenter.color = Color.white;
                    }

                    laser.SetPosition(1, detectHit.point);
                }
                else
                {
                    if (screenCenter.color != Color.white)
                    {
                        screenCenter.color = Color.white;
                    }

                    laser.SetPosition(1, gunControl.Aim.Position);
                }
            }

            // The renderer is switched only when its state differs; only the end of a zoom-out
            // passes false.
            if (laser.enabled != enable)
                laser.enabled = enable;
        }

        private IEnumerator DelayStopShoot()
        {
            // just 1 frame
            yield return null;

            weapon.StopShoot();
        }
    }
}
