/*
 * Sets up a networked mech when Photon instantiates it. The instantiation payload gives the mech
 * index, team, spawn point, pilot id and AI flag. OnPhotonInstantiate registers the object, either
 * as the sender's TagObject or in the AI registry, and then starts SetupVehicle. SetupVehicle
 * waits for the pilot's matchmaking data, builds the vehicle model from the pool, and wires up
 * physics, HUD, controls, statuses, guns and skills. AI mechs also get navigation and
 * behaviour-tree components. Isinitialized turns true only when the whole sequence has finished,
 * and the stored coroutine is stopped if the object is destroyed first.
 */
using System.Collections;
using Mech.Data;
using SickscoreGames.HUDNavigationSystem;
using UI.Battle.Presenters;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DraraVan
{
    public class MechNetworkSetup : Photon.MonoBehaviour
    {
        /// <summary>
        /// Each member's ordinal is its index into photonView.instantiationData, so whoever
        /// instantiates the mech must pack the five values in exactly this order.
        /// </summary>
        public enum InitDataIndex
        {
            MechIndex,
            Team,
            SpawnPoint,
            PilotId,
            IsAI
        }

        /// <summary>
        /// Assigned in OnPhotonInstantiate before SetupVehicle starts, so every later step of the
        /// setup can use it.
        /// </summary>
        private Rigidbody mRigidbody;

        public GameObject ReferenceModel { get; private set; }
        public bool Isinitialized { get; private set; }

        private void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            var mechIndex = (int)photonView.instantiationData[(int)InitDataIndex.MechIndex];
            var team = (int)photonView.instantiationData[(int)InitDataIndex.Team];
            var spawnPoint = (int)photonView.instantiationData[(int)InitDataIndex.SpawnPoint];
            var pilotId = photonView.instantiationData[(int)InitDataIndex.PilotId].ToString();
            var isAI = (bool)photonView.instantiationData[(int)InitDataIndex.IsAI];

            if (!isAI)
            {
                // For human pilots the sending Photon player gets this object as its TagObject, so
                // the player's mech can be reached from the player.
                info.sender.TagObject = gameObject;
            }
            else
            {
                // Add-or-replace: a second AI mech with the same pilot id overwrites the earlier
                // registry entry instead of throwing on a duplicate key.
                if (!AIControlCenter.Instance.GeneratedAIEntities.ContainsKey(pilotId))
                {
                    AIControlCenter.Instance.GeneratedAIEntities.Add(pilotId, gameObject);
                }
                else
                {
                    AIControlCenter.Instance.GeneratedAIEntities[pilotId] = gameObject;
                }

                // Only clients other than the master client record the AI pilot's team and spawn
                // point here, once that pilot appears in matchmaking.
                if (!PhotonNetwork.isMasterClient)
                {
                    StartCoroutine(SetupPilotTeam(pilotId, team, spawnPoint));
                }
            }

            mRigidbody = GetComponent<Rigidbody>();
            // Kept so OnDestroy can stop the setup if the object goes away mid-sequence.
            generateModelJob = StartCoroutine(SetupVehicle(transform, pilotId, mechIndex, team, isAI));
            ExobotBattleControl.Instance.TeamCtrl.AddMech(GetComponent<Targetable>(), team, pilotId);

            gameObject.name = "Pilot_" + pilotId;
        }

        private IEnumerator SetupPilotTeam(string pilotId, int team, int spawnPoint)
        {
            // Polls once per frame, with no timeout, until matchmaking knows this pilot.
            while (!MatchmakingControl.Instance.Pilots.ContainsKey(pilotId))
            {
                yield return null;
            }

            MatchmakingControl.Instance.Pilots[pilotId].TeamSetup = new TeamSetup(team, spawnPoint);
        }


        private IEnumerator SetupVehicle(Transform rootTransform, string pilotId, int mechIndex, int team, bool isAI)
        {
            // Setup cannot start until the pilot's mech list has arrived, because mechIndex
            // indexes that list.
            while (!MatchmakingControl.Instance.PlayerMechs.ContainsKey(pilotId))
            {
                yield return null;
            }

            var mechInfo = rootTransform.GetComponent<MechInfo>();
            mechInfo.IsNPC = isAI;
            mechInfo.PilotId = pilotId;

            // Changes a global Application setting, and nothing here restores it afterwards.
            Application.backgroundLoadingPriority = ThreadPriority.Low;

            var mech = MatchmakingControl.Instance.PlayerMechs[pilotId][mechIndex];
            // A copy of the pooled prototype becomes this mech's model, and the next line copies
            // the prototype's original materials onto that copy.
            ReferenceModel = Instantiate(VehiclePool.Instance.Pool[mech.Vehicle.Model]);
            IxsaNia.MechBuilder.Instance.AssignOriginalMaterial(VehiclePool.Instance.Pool[mech.Vehicle.Model], ReferenceModel);
            ReferenceModel.SetActive(true);
            // Removes the placeholder child and parents the model at the root's local origin with
            // identity rotation and unit scale.
            InitializeMechVehicle(ReferenceModel, rootTransform);

            mech.Vehicle.Prefab = gameObject;
            mech.Vehicle.SetupModel = ReferenceModel;

            var moveControl = rootTransform.Find("Mech Control/Movement").GetComponent<Mech.MechMovement>();
            moveControl.Vehicle = mech.Vehicle;


            // The body is made dynamic first. After one frame, copies not owned by this client
            // switch to kinematic with discrete collision so they don't run their own physics.
            mRigidbody.isKinematic = false;

            yield return null;

            if (!photonView.isMine)
            {
                mRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                mRigidbody.isKinematic = true;
            }

            var manualGravity = ReferenceModel.GetComponent<ManualGravity>();
            if (manualGravity != null)
            {
                manualGravity.Target = mRigidbody;
            }

            // Must finish before anything below reads mechInfo.Definition or mechInfo.Data,
            // because SetupMechInfo fills both.
            yield return StartCoroutine(SetupMechInfo(mechInfo, mechIndex, pilotId, ReferenceModel));

            var navTargetElement = rootTransform.Find("HUD Element Pivot").GetComponent<HUDNavigationElement>();
            var skillControl = rootTransform.Find("Mech Control/Skill").GetComponent<ExobotSkillControl>();
            var armsSetup = ReferenceModel.GetComponent<IxsaNia.MechArmsSetup>();

            var attachmentHitPointPresenter = rootTransform.GetComponent<AttachmentHitPointPresenter>();
            attachmentHitPointPresenter.Paramters.SkillHandler = skillControl;

            // Other players' mechs get a floating nav indicator and a coloured name label. The
            // local main player's mech instead takes the audio listener, input controllers, HUD
            // system, life bar, combat buttons and emote panel.
            if (!mechInfo.IsMainPlayer)
            {
                attachmentHitPointPresenter.Paramters.Indicator = navTargetElement;

                yield return StartCoroutine(SetupHUD(navTargetElement, mechInfo.Data.PlayerName, team));
            }
            else
            {
                // Turns off the camera's listener before adding one to the model, so only one
                // AudioListener is active.
                Camera.main.GetComponent<AudioListener>().enabled = false;
                armsSetup.AudioListener.gameObject.AddComponent<AudioListener>();

                var mainUi = GameObject.FindWithTag("Main UI").transform;
                EnbleControllers(rootTransform);
                var inputControl = rootTransform.Find("Mech Control/Input");

                SetupHUDSystem();
                attachmentHitPointPresenter.Paramters.LifeBar = mainUi.Find("Canvas/Player Life Bar/Background/Fill").GetComponent<Image>();
                var eventBinder = mainUi.Find("Combat Buttons Event Binder").GetComponent<CombatButtonsEventBinder>();
                eventBinder.Setup(inputControl.GetComponent<PlayerInputController>());
                GameObject.FindWithTag("EmoteControl").GetComponent<EmotePanelControl>().SetupPhotonView(photonView);

                mRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            }

            // Obstacles go on the main player's mech and on human mechs owned by other clients. AI
            // mechs, and non-main mechs owned here, get none.
            if (mechInfo.IsMainPlayer || (!photonView.isMine && !mechInfo.IsNPC))
            {
                AddNavMeshObstacle(mechInfo);
            }

            SetupRigidbody(mechInfo.Definition, mRigidbody);

            mechInfo.SpineNode = armsSetup.Spine;

            SetupSpineSyncComponent(armsSetup.Spine.gameObject);

            var gunControl = rootTransform.Find("Mech Control/Gun").GetComponent<ExobotGunControl>();
            gunControl.ArmsRoot = armsSetup.ArmsRoot;

            mechInfo.Data.Team = team;
            rootTransform.GetComponent<Targetable>().Team = team;
            ReferenceModel.AddComponent<VehicleSetupInfo>().Status = rootTransform.GetComponent<SpaceEntityStatus>();
            // Filled by MechBuilder.Setup with attachment statuses. SetupVehicleStatus then
            // appends the vehicle's own status last, so with 3 attachments the vehicle gets index
            // 3.
            var statusCollection = new System.Collections.Generic.List<Status>();

            CarControl carControl = null;
            if (mechInfo.Definition.ControlStyle == VehicleControlStyle.Car)
            {
                carControl = ReferenceModel.GetComponent<CarControl>();
                carControl.SetupControllers(moveControl, mechInfo);
            }

            yield return StartCoroutine(IxsaNia.MechBuilder.Instance.Setup(mech, armsSetup, gunControl, team, mechInfo, statusCollection));
            // Enhancements are calculated after the build so that the final MaxArmor and
            // WalkSpeedModifier values read below include them.
            mech.CalculateVehicleEnhancements();
            SetupVehicleStatus(rootTransform, (int)mech.Vehicle.EnhancedProperty.MaxArmor.FinalValue, statusCollection);

            SetupVehicleWalkSpeed(rootTransform, mech.Vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue, mechInfo.Definition.OverrideController);

            // Base speed is scaled by the walk modifier and capped at MaxSpeed. For example, 40 ×
            // 1.2 = 48 becomes 45 if MaxSpeed is 45.
            var speed = mech.Vehicle.Speed.Value * mech.Vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue;
            if (speed > mech.Vehicle.MaxSpeed.Value)
            {
                speed = mech.Vehicle.MaxSpeed.Value;
            }

            if (carControl != null)
            {
                carControl.SetupSpeedLimit(speed);
            }

            if (isAI)
            {
                var agent = SetupNavAgent(speed, mechInfo.Definition, carControl);
                // Random.Range with int bounds excludes the upper bound, so the AI style is 1 or
                // 2.
                StartCoroutine(SetupAIComponent(team, Random.Range(1, 3), mechInfo.Definition, agent));
            }

            // MechStatus is set only here. PhotonRPCAdapter defers status changes until this array
            // is non-empty.
            mechInfo.MechStatus = statusCollection.ToArray();


            skillControl.SetupSkill(mech, mechInfo.IsMainPlayer);
            gunControl.SetupAntiTargetedSkill(GetComponent<AntiTargetedSkill>());
            gunControl.SortGuns();
            // Components were added during setup, so Photon's cached list of RPC targets is
            // rebuilt to include them.
            photonView.RefreshRpcMonoBehaviourCache();

            Isinitialized = true;
        }

        /// <summary>
        /// Sizes a NavMeshObstacle from the vehicle definition and raises its centre by half the
        /// height, so the box rests on the pivot. For example, a height of 4 gives a centre y of 2.
        /// </summary>
        private void AddNavMeshObstacle(MechInfo mechInfo)
        {
            var nmObstacle = gameObject.AddComponent<NavMeshObstacle>();
            nmObstacle.size = mechInfo.Definition.Size;
            var nmObstaclePosition = nmObstacle.center;
            nmObstaclePosition.y = nmObstacle.size.y * 0.5f;
            nmObstacle.center = nmObstaclePosition;

        }

        /// <summary>
        /// Adds a NavMeshAgent that stays disabled until SetupAIComponent turns it on. Radius is
        /// half the definition width, and speed is divided by 3.6, so 36 becomes 10. For car
        /// vehicles the agent is also handed to CarControl.
        /// </summary>
        private NavMeshAgent SetupNavAgent(float speed, VehicleDefinition definition, CarControl canControl)
        {
            var agent = gameObject.AddComponent<NavMeshAgent>();
            agent.enabled = false;
            agent.autoBraking = false;
            agent.agentTypeID = -1372625422;
            agent.radius = definition.Size.x * 0.5f;
            agent.height = definition.Size.y;
            agent.stoppingDistance = 6f;
            agent.speed = speed / 3.6f;

            if (canControl != null)
            {
                canControl.SetNavAgent(agent);
            }

            return agent;
        }

        /// <summary>
        /// Loads the behaviour asset for the given style, then adds the behaviour tree, optional
        /// ground rotation, extra AI control and hatred control, all disabled where possible. After
        /// 1.5 seconds and once the game has started, it enables them only on the client that owns
        /// this view.
        /// </summary>
        private IEnumerator SetupAIComponent(int team, int style, VehicleDefinition definition, NavMeshAgent agent)
        {
            var AIStyleCreateRequest = new Util.AIStyleAssetCreateRequest(style, true);
            yield return AIStyleCreateRequest;

            GetComponent<Animator>().applyRootMotion = false;
            var bt = gameObject.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            bt.enabled = false;
            bt.ExternalBehavior = AIStyleCreateRequest.CreatedAsset;
            ((BehaviorDesigner.Runtime.SharedInt)bt.GetVariable("Team")).Value = team;

            RotateFromGroundAngle rotateControl = null;
            if (definition.ControlStyle == VehicleControlStyle.Car)
            {
                rotateControl = ReferenceModel.AddComponent<RotateFromGroundAngle>();
                rotateControl.enabled = false;
            }

            var extraControl = gameObject.AddComponent<ExtraAIControl>();
            extraControl.enabled = false;

            gameObject.AddComponent<AITargetHatredControl>();

            yield return new WaitForSeconds(1.5f);
            while (!MatchmakingControl.Instance.IsGameStarted)
            {
                yield return null;
            }

            if (photonView.isMine)
            {
                agent.enabled = true;
                bt.enabled = true;
                extraControl.enabled = true;

                if (rotateControl != null)
                {
                    rotateControl.enabled = true;
                }
            }
        }

        /// <summary>
        /// Rotation freezes are rebuilt from scratch. Mass, drag and angular drag are overridden
        /// only when the definition gives a positive value; zero keeps the Rigidbody's current
        /// value. The centre-of-mass offset is added to the existing centre, not assigned over it.
        /// </summary>
        private void SetupRigidbody(VehicleDefinition definition, Rigidbody rg)
        {
            rg.constraints = RigidbodyConstraints.None;
            if (definition.Rigidbody.PhysicsRotationFrezzes.X)
            {
                rg.constraints = RigidbodyConstraints.FreezeRotationX;
            }

            if (definition.Rigidbody.PhysicsRotationFrezzes.Y)
            {
                rg.constraints |= RigidbodyConstraints.FreezeRotationY;
            }

            if (definition.Rigidbody.PhysicsRotationFrezzes.Z)
            {
                rg.constraints |= RigidbodyConstraints.FreezeRotationZ;
            }

            if (definition.Rigidbody.Mass > 0f)
            {
                rg.mass = definition.Rigidbody.Mass;
            }

            if (definition.Rigidbody.Drag > 0f)
            {
                rg.drag = definition.Rigidbody.Drag;
            }

            if (definition.Rigidbody.AngularDrag > 0f)
            {
                rg.angularDrag = definition.Rigidbody.AngularDrag;
            }

            rg.centerOfMass += definition.Rigidbody.CenterOfMassOffset;
        }

        /// <summary>
        /// Only the main player's mech activates these four control children; other mechs leave
        /// them in their prefab state.
        /// </summary>
        private void EnbleControllers(Transform root)
        {
            root.Find("Mech Control/Aim").gameObject.SetActive(true);
            root.Find("Mech Control/Search Target").gameObject.SetActive(true);
            root.Find("Mech Control/Movement").gameObject.SetActive(true);
            root.Find("Mech Control/Input").gameObject.SetActive(true);
        }

        /// <summary>
        /// An override controller is applied before Rebind, so the WalkSpeedModifier parameter is
        /// set on the rebound animator.
        /// </summary>
        private void SetupVehicleWalkSpeed(Transform mechRoot, float walkSpeedModifier, RuntimeAnimatorController controller)
        {
            var assetStateHandler = mechRoot.GetComponent<AnimatorStateHandler>();
            if (controller != null)
            {
                assetStateHandler.OverrideController(controller);
            }

            assetStateHandler.Rebind();
            assetStateHandler.SetFloat("WalkSpeedModifier", walkSpeedModifier);
        }

        /// <summary>
        /// Starts the vehicle at full health and records its position in the shared status list
        /// before appending it.
        /// </summary>
        private void SetupVehicleStatus(Transform mechRoot, int hitPoint, System.Collections.Generic.List<Status> statusCollection)
        {
            var mechEntityStatus = mechRoot.GetComponent<SpaceEntityStatus>();

            mechEntityStatus.MaxHitPoint = hitPoint;
            mechEntityStatus.HitPoint.Value = mechEntityStatus.MaxHitPoint;

            mechEntityStatus.Index = statusCollection.Count;
            statusCollection.Add(mechEntityStatus);
        }

        /// <summary>
        /// Adding the sync to ObservedComponents makes this photonView serialize the spine rotation
        /// through it.
        /// </summary>
        private void SetupSpineSyncComponent(GameObject spine)
        {
            var spineSync = spine.AddComponent<MechSpineRotationSync>();
            spineSync.UsingPhotonView = photonView;
            photonView.ObservedComponents.Add(spineSync);
        }

        private void InitializeMechVehicle(GameObject mechSetup, Transform mechRoot)
        {
            Destroy(mechRoot.Find("MechSetup PlaceHolder").gameObject);

            mechSetup.transform.parent = mechRoot;
            mechSetup.transform.localScale = Vector3.one;
            mechSetup.transform.localRotation = Quaternion.identity;
            mechSetup.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Waits until pilot data, mech list and player name are all present, then copies them and
        /// the model's VehicleDefinition into mechInfo.
        /// </summary>
        private IEnumerator SetupMechInfo(MechInfo mechInfo, int mechIndex, string pilotId, GameObject mechSetup)
        {
            while (!MatchmakingControl.Instance.Pilots.ContainsKey(pilotId) || !MatchmakingControl.Instance.PlayerMechs.ContainsKey(pilotId) || !MatchmakingControl.Instance.PlayerNames.ContainsKey(pilotId))
            {
                yield return null;
            }

            mechInfo.Data.PilotData = MatchmakingControl.Instance.Pilots[pilotId];
            mechInfo.Data.PilotData.OperatingVehicleIndex = mechIndex;
            mechInfo.Data.Mechs = MatchmakingControl.Instance.PlayerMechs[pilotId];
            mechInfo.Data.PlayerName = MatchmakingControl.Instance.PlayerNames[pilotId];

            mechInfo.Definition = mechSetup.GetComponent<VehicleDefinition>();
        }

        private IEnumerator SetupHUD(HUDNavigationElement HUDElement, string playerName, int team)
        {
            // The indicator label may not exist yet, so this polls until it does.
            while (HUDElement.IndicatorName == null)
            {
                yield return null;
            }

            //Indicator Display
            HUDElement.IndicatorName.text = playerName;

            // Team colours depend on the local player's Team custom property, so this also polls
            // until that property is set.
            while (!PhotonNetwork.player.CustomProperties.ContainsKey("Team"))
            {
                yield return null;
            }

            var isTeammate = (int)PhotonNetwork.player.CustomProperties["Team"] == team;

            HUDElement.IndicatorName.color = isTeammate
                                                 ? TeamBattleScoreControl.Instance.ColorTeammate
                                                 : TeamBattleScoreControl.Instance.ColorOppomentTeam;

            HUDElement.IndicatorIcon.IconColor = isTeammate
                                                     ? TeamBattleScoreControl.Instance.ColorTeammate
                                                     : TeamBattleScoreControl.Instance.ColorOppomentTeam;
            
            HUDElement.OffscreenIndicatorIcon.IconColor = isTeammate
                                                              ? TeamBattleScoreControl.Instance.ColorTeammate
                                                              : TeamBattleScoreControl.Instance.ColorOppomentTeam;
        }

        /// <summary>
        /// Hides the main player's own indicator pivot and points the HUD navigation system at the
        /// main camera and this mech.
        /// </summary>
        private void SetupHUDSystem()
        {
            transform.Find("HUD Element Pivot").gameObject.SetActive(false);
            var HUDNavSystem = GameObject.FindWithTag("HUD System").GetComponent<HUDNavigationSystem>();
            HUDNavSystem.PlayerCamera = Camera.main;
            HUDNavSystem.PlayerController = transform;
        }

        private Coroutine generateModelJob;

        /// <summary>
        /// Stops SetupVehicle if it is still running, so it doesn't keep configuring a destroyed
        /// mech.
        /// </summary>
        private void OnDestroy()
        {
            if (generateModelJob != null)
            {
                StopCoroutine(generateModelJob);
            }
        }
    }
}
