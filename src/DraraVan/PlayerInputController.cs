/*
 * Turns the local player's keyboard, on-screen joystick and drag input into mech movement and
 * camera rotation. It also routes button presses to skill casting and self-destruct. Start waits
 * for the main camera, hooks up the drag callback, and finds the gun, skill and movement controls
 * under the mech root. It also finds the destruct warning and sensitivity slider on the main UI,
 * and initializes the warning once matchmaking reports that the game has started. Update applies
 * movement only after that point.
 */
using UnityEngine;
using System.Collections;
using Mech;
using UnityEngine.UI;

namespace DraraVan
{

    /// <summary>
    /// 移動機器人玩家輸入系統
    /// </summary>
    [RequireComponent(typeof(GestureInput))]
    public class PlayerInputController : MonoBehaviour
    {

        [SerializeField]
        private Transform mechRoot;
        private ExobotGunControl gunControl;
        private ExobotSkillControl skillControl;
        private GestureInput gesture;
        private MechMovement mechMove;
        private SpaceEntityStatus status;
        private CameraController cameraCtrl;
        private DestructWarningControl destructWarningControl;
        private PhotonView photonView;
        private Slider cameraRotateSensitivity;
        /// <summary>
        /// Name of the on-screen joystick read for the movement axes.
        /// </summary>
        private string ultimateJoystickMovement = "Movement";


        private IEnumerator Start()
        {
            while (Camera.main == null)
            {
                yield return null;
            }

            gesture = GetComponent<GestureInput>();
            gesture.OnDrag = OnDrag;
            status = mechRoot.GetComponent<SpaceEntityStatus>();
            gunControl = mechRoot.Find("Mech Control/Gun").GetComponent<ExobotGunControl>();
            skillControl = mechRoot.Find("Mech Control/Skill").GetComponent<ExobotSkillControl>();
            mechMove = mechRoot.Find("Mech Control/Movement").GetComponent<MechMovement>();
            cameraCtrl = Camera.main.GetComponent<CameraController>();
            photonView = mechRoot.GetComponent<PhotonView>();

            Transform uiRoot = GameObject.FindWithTag("Main UI").transform;
            destructWarningControl = uiRoot.Find("Canvas/Destruct Warning").GetComponent<DestructWarningControl>();
            cameraRotateSensitivity = uiRoot.Find("Canvas/Camera Rotate Sensitivity").GetComponent<Slider>();

            // The warning calls back into SelfDestruct, which broadcasts the RPC.
            destructWarningControl.DestructAction = SelfDestruct;

            while(!MatchmakingControl.Instance.IsGameStarted)
            {
                yield return null;
            }
            destructWarningControl.Init();
        }

        private void Update()
        {
            if (MatchmakingControl.Instance.IsGameStarted)
            {
                // 手指碰觸螢幕的時候，不要旋轉相機畫面
                cameraCtrl.IsManuallyRotate = !gesture.IsFinishedDrag;

                // 玩家移動操作歸零
                mechMove.Movement = Vector3.zero;

                // 如果手指/鍵盤有動作
                FetchAxis(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
                // Both sources write the same Movement, which is cleared first each frame. The
                // joystick pass runs second, so a joystick axis beyond the dead zone overrides the
                // keyboard on that axis, while a resting joystick keeps the keyboard value.
                FetchAxis(UltimateJoystick.GetHorizontalAxis(ultimateJoystickMovement), UltimateJoystick.GetVerticalAxis(ultimateJoystickMovement));
            }
        }

        private void FetchAxis(float horizontal, float vertical)
        {
            // Values within ±0.01 count as no input and leave the axis unchanged. Keyboard 1 with
            // joystick 0 gives x = 1; with joystick -0.5 it gives -0.5.
            if (horizontal > 0.01f || horizontal < -0.01f)
            {
                mechMove.Movement.x = horizontal;
            }
            if (vertical > 0.01f || vertical < -0.01f)
            {
                mechMove.Movement.z = vertical;
            }
        }

        /// <summary>
        /// 當滑鼠向量改變的時候，更新相機的角度。
        /// </summary>
        private void OnDrag(Vector2 delta)
        {
            // The slider value is mapped to 0.01–0.41, so 0.5 gives 0.21, and the drag delta is
            // scaled by it; Lerp clamps t to 0–1.
            float maxRotate = Mathf.Lerp(0.01f, 0.41f, cameraRotateSensitivity.value);
            // Rotation is assigned, not accumulated, so it reflects only this drag delta.
            cameraCtrl.Rotation = delta * maxRotate;
        }

        // Called from Ultimate Joystick
        public void CastSkill()
        {
            skillControl.CastSkill();
        }

        // Called from Ultimate Joystick Action - OnClick
        public void StartDestruct()
        {
            destructWarningControl.StartCountdown();
            WeaponTypeGenerator.Instance.CancelHighlightButton();
        }

        // Called from Ultimate Joystick Action - OnClick
        public void StopDestruct()
        {
            destructWarningControl.Cancel();
        }

        private void SelfDestruct()
        {
            // Sent to every client, including this one, with the sender's network time as the only
            // argument.
            photonView.RPC(
                "SelfDestruct",
                PhotonTargets.All,
                new object[] { PhotonNetwork.time }
            );
        }
    }
}
