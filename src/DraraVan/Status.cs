/*
 * Health record: slot in the owner's status list, owner, max and reactive current hit points, and
 * a death flag.
 */
using UnityEngine;
using UniRx;

namespace DraraVan
{
    public class Status : MonoBehaviour
    {
        [HideInInspector]
        public int Index;
        [HideInInspector]
        public GameObject Owner;
        [HideInInspector]
        public int MaxHitPoint;

        public IntReactiveProperty HitPoint { get; set; }

        [HideInInspector]
        public bool IsDead;
    }
}
