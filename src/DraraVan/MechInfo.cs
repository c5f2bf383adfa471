/*
 * Holds per-mech match data on the mech's object: battle data, pilot id, HUD element, definition,
 * recent attackers and part statuses. It also provides two ownership checks built from its
 * PhotonView.
 */
using System.Collections.Generic;
using SickscoreGames.HUDNavigationSystem;
using UnityEngine;

namespace DraraVan
{
    public class MechInfo : MonoBehaviour
    {
        public BattlePlayer Data;
        public string PilotId;
        public HUDNavigationElement HUDElement;

        [HideInInspector]
        public VehicleDefinition Definition;

        [HideInInspector]
        public GameObject LastHitPlayer;

        public Dictionary<MechInfo, float> RecentlyHitPlayers;

        public Status[] MechStatus;

        public bool IsNPC;

        /// <summary>
        /// True only on the client that owns the view, and only for a non-NPC mech; Awake must have
        /// run first.
        /// </summary>
        public bool IsMainPlayer
        {
            get
            {
                return photonView.isMine && !IsNPC;  
            }
        }

        /// <summary>
        /// True only on the master client for an NPC, so a single client counts as driving each AI.
        /// </summary>
        public bool IsControlledAI
        {
            get
            {
                return PhotonNetwork.isMasterClient && IsNPC;
            }
        }

        private PhotonView photonView;

        public Transform SpineNode;

        private void Awake()
        {
            RecentlyHitPlayers = new Dictionary<MechInfo, float>();
            photonView = GetComponent<PhotonView>();
        }
    }
}
