/*
 * Groups the fixed strings and numbers the game refers to by name: input axes, animator
 * parameters, tags, layers, control paths, networked property keys, behavior tree variables and UI
 * paths. Each nested struct holds only consts and no instance fields, so it serves purely as a
 * named group. Because the values are plain strings, a typo or rename here is not caught by the
 * compiler and must match whatever asset or setting carries the same name.
 */
using UnityEngine;

namespace DraraVan
{
    public static class Constants
    {
        /// <summary>
        /// Axis names; spaces and letter case are part of each name.
        /// </summary>
        public struct InputKey
        {
            public const string Vertical = "Vertical";
            public const string Horizontal = "Horizontal";
            public const string CameraRotationHorizontal = "Camera Rotation Horizontal";
        }

        /// <summary>
        /// Parameter names are matched as exact strings, so the spelling here must match the
        /// animator exactly.
        /// </summary>
        public struct AnimatorParamter
        {
            public const string WalkSpeedModifier = "WalkSpeedModifier";
            public const string IsDead = "IsDead";
            public const string IsMoving = "IsMoving";
            public const string Velocity = "Velocity";
        }

        /// <summary>
        /// Tag strings must match the tags defined in the project, spaces included.
        /// </summary>
        public struct Tag
        {
            public const string MainUI = "Main UI";
            public const string Joystick = "Joystick UI";
            public const string Player = "Player";
            public const string Ally = "Ally";
            public const string HUDSystem = "HUD System";
            public const string JoystickWheel = "JoystickWheel";
        }

        public struct Layer
        {
            public const string Ground = "Ground";
            public const string Environment = "Environment";
            /// <summary>
            /// This one is the built-in Default layer, unlike the custom layer names beside it.
            /// </summary>
            public const string PlayerDefault = "Default";
            public const string AntiStuck = "AntiStuck";
        }

        /// <summary>
        /// Slash-separated child paths; all but HUDElement sit under a Mech Control parent.
        /// </summary>
        public struct ControlPath
        {
            public const string Input = "Mech Control/Input";
            public const string Aim = "Mech Control/Aim";
            public const string Gun = "Mech Control/Gun";
            public const string Skill = "Mech Control/Skill";
            public const string Movement = "Mech Control/Movement";
            public const string SearchTarget = "Mech Control/Search Target";
            public const string HUDElement = "HUD Element Pivot";
        }

        /// <summary>
        /// Entries containing {0} are format templates. Passing an id to string.Format turns Kills
        /// into that id followed by ::Kills. AIPilotId places the id between AI_ and _PilotId.
        /// </summary>
        public struct NetPropertyKey
        {
            public const string BattleStartTime = "BattleStartTime";
            public const string PlayerAttachments = "Attachments";
            public const string PlayerVehicles = "Vehicles";
            public const string PlayerName = "PlayerName";
            public const string Team = "Team";
            public const string SpawnPointIndex = "SpawnPointIndex";
            public const string GameSparksPlayerId = "GameSparksPlayerId";
            public const string AIPilotId = "AI_{0}_PilotId";
            public const string DamageDealt = "{0}::DamageDealt";
            public const string Kills = "{0}::Kills";
            public const string KillsStreak = "{0}::KillsStreak";
            public const string KillsStreakCount = "{0}::KillsStreakCount";
            public const string Captures = "{0}::Captures";
            public const string IsGeneratedAllNPCs = "IsGeneratedAllNPCs";
        }

        /// <summary>
        /// Variable names that must match the names used inside the behavior trees.
        /// </summary>
        public struct BehaviorTreeVarible
        {
            public const string AttackTarget = "AttackTarget";
            public const string Provoked = "Provoked";
            public const string Candidate = "CandidateTarget";
        }

        public struct UIPath
        {
            public const string MainRoot = "Canvas";
            public const string AimIcon = "Canvas/Aim Icon";
            /// <summary>
            /// Built from AimIcon, so it resolves to Canvas/Aim Icon/Sniper Scope and follows any
            /// change to AimIcon.
            /// </summary>
            public const string SniperAimIcon = AimIcon + "/Sniper Scope";
            /// <summary>
            /// Uses ScreenCenter, which is declared further down. Const initializers may refer to
            /// later consts, so this resolves to Canvas/Screen Center/Fire Range Assistant.
            /// </summary>
            public const string FireRangeAssistant = ScreenCenter + "/Fire Range Assistant";
            public const string LockIcon = "Canvas/Lock On Icon";
            public const string ButtonEventBinder = "Combat Buttons Event Binder";
            public const string PlayerLifeBar = "Canvas/Player Life Bar/Background/Fill";
            public const string MechPreparationCountDown = "Canvas/MechPreparation";
            public const string GameCountDown = "Canvas/Game Countdown";
            public const string Joystick = "Canvas/Ultimate Joystick Movement/Joystick";
            public const string FireButton = "Canvas/LowerRightButtons/FireAllButton";
            public const string SkillButton = "Canvas/LowerRightButtons/SkillButton";
            public const string SkillIcon = "Canvas/LowerRightButtons/SkillButton/SkillIcon";
            public const string CooldownIcon = "Canvas/LowerRightButtons/SkillButton/CooldownIcon";
            public const string DestructButton = "Canvas/LowerRightButtons/Destruct Button";
            public const string DestructWarning = "Canvas/Destruct Warning";
            public const string SpecialAbilityCancelButton = "Canvas/Special Ability Cancel Button";
            public const string SpecialAbilityFireButton = "Canvas/Special Ability Fire Button";
            public const string ScreenCenter = "Canvas/Screen Center";
            public const string CameraRotateSensitivity = "Canvas/Camera Rotate Sensitivity";
        }

        /// <summary>
        /// Declared as float so they can be used in float arithmetic without casts.
        /// </summary>
        public const float DefaultGameTime = 600;
        public const float DefaultGoalScore = 1000;
        public const float CastSkillTime = 0.3f;
        /// <summary>
        /// Names used as lookup keys for a pool and for prefabs or objects, not as paths.
        /// </summary>
        public const string PoolFX = "FX";
        public const string DamageTextPrefab = "Damage Text";
        public const string AudioListenerPath = "Audio Listener";
    }
}
