/*
 * Tracks a mech shield's hit points and switches the shield off when they run out. Awake installs
 * a fresh reactive hit point value starting at 5000 and subscribes the static handler with the
 * shared Paramter bundle. Start waits for an owner so it can cache that owner's PhotonView.
 */
using System.Collections;
using System.Collections.Generic;
using IxsaNia;
using DraraVan;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace UI.Battle.Presenters
{
    [RequireComponent(typeof(MechShield))]
    public class ShieldHitPointPresenter : MonoBehaviour
    {
        #region --------------------- 🚩 Fields 🚩 ---------------------
        public Paramter Paramters;
        #endregion ------------------ 🚩 Fields 🚩 ---------------------

        #region ---------------- ✨ MonoBehaviour ✨ ------------------

        void Awake()
        {
            Paramters = new Paramter();
            Paramters.ShieldStatus = GetComponent<MechShield>();
            Paramters.ShieldStatus.HitPoint = new IntReactiveProperty(5000);
            Paramters.ShieldStatus.HitPoint.Subscribe((value) => { OnHitPointChanged(value, Paramters); });
        }

        IEnumerator Start()
        {
            while (Paramters.ShieldStatus.Owner == null)
                yield return null;

            Paramters.NetworkView = Paramters.ShieldStatus.Owner.GetComponent<PhotonView>();
        }

        #endregion --------------- ✨ MonoBehaviour ✨ ------------------

        #region ------------------------ ✨ Static ✨ ------------------------

        static void OnHitPointChanged(int value, Paramter paramters)
        {
            // A negative value is clamped by writing 0 back, which notifies subscribers again, so
            // the handler reruns with 0; e.g. 30 damage on 20 hit points gives -10, then 0.
            if (value < 0)
            {
                paramters.ShieldStatus.HitPoint.Value = 0;
                return;
            }
            // Runs only on the first drop to zero, since IsDead blocks repeats; the object, its
            // collider and the flag are all switched.
            if (value == 0 && !paramters.ShieldStatus.IsDead)
            {
                paramters.ShieldStatus.gameObject.SetActive(false);
                paramters.ShieldStatus.IsDead = true;
                paramters.ShieldStatus.GetComponent<Collider>().enabled = false;
            }
        }

        #endregion --------------------- ✨ Static ✨ ------------------------

        #region ----------------- 🚩 Sub Class 🚩 ---------------------

        /// <summary>
        /// Wrapper use to synchronize information between presenter, domain logic, etc.
        /// </summary>       
        public class Paramter
        {
            public MechShield ShieldStatus;
            public PhotonView NetworkView;
        }

        #endregion -------------- 🚩 Sub Class 🚩 ---------------------
    }
}
