/*
 * Drives a mech's rigidbody from a Movement vector that other code sets. Player input is mapped
 * relative to the camera, while NPC input is used as a world direction. Each frame the component
 * turns the mech toward its movement and feeds the animator's velocity and moving flags. It
 * switches root motion on the ground flag, which trigger contacts keep up to date, and syncs
 * velocity to Photon for the owner. After animation it counter-rotates the spine by the
 * mech-to-camera yaw. Nothing runs until a startup coroutine has found the camera, the joystick
 * and the spine node.
 */
namespace Mech
{
using System.Collections;
using DraraVan;
using UnityEngine;

public class MechMovement : MonoBehaviour
{
	public float RotationSpeed = 2f;
	public Vector3 MoveDirection { get; private set; }
	public bool IsForceDisableRootMotion { get; private set; }
	public float NormalizedForwardVelocity { get; private set; }
	public bool IsGrounded { get; private set; }

	public LayerMask GroundLayer;

	private PhotonView photonView;

    [HideInInspector]public Vector3 Movement;
	public Rigidbody Mech;
	[HideInInspector]public global::Mech.Data.MechVehicle Vehicle;

	private SpaceEntityStatus status;

	private AnimatorStateHandler stateHandler;

	private Vector3 cameraForward;
	private Transform mCamera;
	private Vector3 move;
	/// <summary>
	/// Multiplying by (1,0,1) drops the vertical component, which flattens directions onto the
	/// ground plane.
	/// </summary>
	private Vector3 noUpVector = new Vector3(1f, 0f, 1f);
	private Transform mechTransform;
	private float currentForwardSpeed;
	private MechInfo mechInfo;
	private PhotonTransformView photonTransformView;
	private Transform joystickTrans;
	private float currentMechTurnAngle;
	private Vector3 spineRotateAngle = Vector3.zero;
	private bool isMoveAvailable = true;
	private MechNetworkSetup mechSetup; 

	private GameObject joystickGameObject;
	private bool isComponentReady = false;
	private bool hasTransformView;

	private void Awake()
	{
		mechTransform = Mech.transform;
		status = Mech.GetComponent<SpaceEntityStatus>();
		stateHandler = Mech.GetComponent<AnimatorStateHandler>();
		MoveDirection = Vector3.zero;
		mechInfo = Mech.GetComponent<MechInfo>();
		photonView = Mech.GetComponent<PhotonView>();
		photonTransformView = Mech.GetComponent<PhotonTransformView>();
		this.hasTransformView = this.photonTransformView != null;

		this.mechSetup = this.mechTransform.GetComponent<MechNetworkSetup>();
    }

	/// <summary>
	/// Polls once per frame until the main camera, an object tagged JoystickWheel and the spine
	/// node all exist. Update and LateUpdate do nothing until this finishes.
	/// </summary>
	private IEnumerator Start()
	{
		while (Camera.main == null)
		{
			yield return null;
		}
		mCamera = Camera.main.transform;

		while (joystickGameObject == null)
		{
			joystickGameObject = GameObject.FindWithTag("JoystickWheel");
			yield return null;
		}
		joystickTrans = joystickGameObject.transform;

		while (mechInfo.SpineNode == null)
		{
			yield return null;
		}

		isComponentReady = true;
	}

	private void Update()
	{
		if (!isComponentReady)
		{
			return;
		}

		Vector3 mechForward = Vector3.Scale(mechTransform.forward, noUpVector);
		// Signed yaw from the mech's flat facing to cameraForward. cameraForward is refreshed
		// inside Move, so here it still holds the value from the last player Move.
		currentMechTurnAngle = Vector3.SignedAngle(mechForward, cameraForward, Vector3.up);

		UpdateJoystickRotation();

		// Car-style vehicles only move. They skip the end-of-game, death and movability checks as
		// well as the animator and root-motion updates below.
		if (mechInfo.Definition.ControlStyle == VehicleControlStyle.Car)
		{
			Move();
			return;
		}

		if (BattleMain.Instance.CurrentGameState == DraraVan.GameState.End || status.IsDead)
        {
			if (IsGrounded)
			{
				Mech.velocity = Vector3.zero;
			}
			Movement = Vector3.zero;
			return;
        }

		// Movement is cleared without returning, so Move still runs and the animator velocity
		// eases toward zero.
		if (!isMoveAvailable)
        {
			Movement = Vector3.zero;
		}

		this.Move();
		currentForwardSpeed = stateHandler.GetFloat("Velocity");
		// Lerping by deltaTime moves the animator value a fraction of the way toward the target
		// each frame instead of snapping to it.
		stateHandler.SetFloat("Velocity", Mathf.Lerp(currentForwardSpeed, NormalizedForwardVelocity, Time.deltaTime));
		stateHandler.SetBool("IsMoving", (currentForwardSpeed > 0.1f));

		if (IsForceDisableRootMotion)
		{
			return;
		}

		// Root motion is turned off while airborne so that it does not override the rigidbody, and
		// turned back on once grounded. A forced disable above takes priority over both.
		if (!IsGrounded && stateHandler.IsApplyRootMotion)
		{
			stateHandler.IsApplyRootMotion = false;
			return;
		}

		if (IsGrounded && !stateHandler.IsApplyRootMotion)
		{
			stateHandler.IsApplyRootMotion = true;
		}
	}

	private void UpdateJoystickRotation()
	{
		joystickTrans.localEulerAngles = new Vector3(0f, 0f, currentMechTurnAngle);
	}

	/// <summary>
	/// Runs after the animator has posed the skeleton, so the spine's X rotation offset survives
	/// this frame. It also waits for the network setup to finish initializing.
	/// </summary>
	private void LateUpdate()
	{
		if (!isComponentReady || !mechSetup.Isinitialized)
		{
			return;
		}
		Vector3 oldAngle = mechInfo.SpineNode.localEulerAngles;

		spineRotateAngle.Set(oldAngle.x - currentMechTurnAngle, oldAngle.y, oldAngle.z);
		mechInfo.SpineNode.localEulerAngles = spineRotateAngle;
	}

	private void Move()
	{
		// NPC Movement is already a world direction. Player Movement is a stick value whose z axis
		// follows the flattened camera forward and whose x axis follows the camera right.
		if (mechInfo.IsNPC)
		{
			move = Movement;
		}
		else
		{
			cameraForward = Vector3.Scale(this.mCamera.forward, this.noUpVector).normalized;
			move = cameraForward * this.Movement.z + this.mCamera.right * this.Movement.x;
		}

		// The 0.01 threshold on the squared length (0.1 in length) ignores tiny input.
		// MoveDirection therefore keeps the last meaningful direction.
		if (move.sqrMagnitude > 0.01f)
		{
			if (mechInfo.Definition.ControlStyle == VehicleControlStyle.Mech)
			{
				mechTransform.rotation =
					Quaternion.Slerp(mechTransform.rotation,
					Quaternion.LookRotation(move),
					Time.deltaTime * this.RotationSpeed);
			}
			MoveDirection = move;
		}

		// This value is not normalized. With input of length 1 it is 1 straight ahead, 0 sideways
		// and -1 backwards.
		NormalizedForwardVelocity = Vector3.Dot(mechTransform.forward, move);

		if (this.hasTransformView && this.photonView.isMine)
		{
			this.photonTransformView.SetSynchronizedValues(this.Mech.velocity, this.RotationSpeed);
		}
	}

	/// <summary>
	/// Ignored while the component is disabled. The state handler is fetched again, so the call
	/// works even before Awake has cached it. Disabling root motion also stops the rigidbody.
	/// </summary>
	public void ForceEnableRootMotion(bool isEnable)
	{
		if (!this.enabled)
		{
			return;
		}
		this.IsForceDisableRootMotion = !isEnable;
		this.stateHandler = this.Mech.GetComponent<AnimatorStateHandler>();
		this.stateHandler.IsApplyRootMotion = isEnable;
		if (!isEnable)
		{
			this.Mech.velocity = Vector3.zero;
		}
	}

    public void SetMovable(bool enable)
    {
		isMoveAvailable = enable;
    }

    private void OnTriggerStay(Collider other)
    {
		int otherObjLayerMask = 1 << other.gameObject.layer;
		// A ground collider staying in contact sets the grounded flag; a non-ground one leaves it,
		// and leaving the ground clears it.
		this.IsGrounded |= ((otherObjLayerMask & GroundLayer) == otherObjLayerMask);
	}

	/// <summary>
	/// Any ground collider that leaves clears the flag, even if another ground contact remains. The
	/// remaining contact's next OnTriggerStay sets the flag again.
	/// </summary>
	private void OnTriggerExit(Collider other)
    {
		int otherObjLayerMask = 1 << other.gameObject.layer;
		if ((otherObjLayerMask & GroundLayer) == otherObjLayerMask)
		{
			this.IsGrounded = false;
		}
	}
}
}
