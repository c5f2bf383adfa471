/*
 * On Start, copies totalCount onto the required LoopScrollRect and refills its cells from index 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SG
{
    [DisallowMultipleComponent()]
    [RequireComponent(typeof(LoopScrollRect))]
    public class InitOnStart : MonoBehaviour
    {
        public int totalCount = -1;

        void Start()
        {
            LoopScrollRect ls = GetComponent<LoopScrollRect>();
            ls.totalCount = totalCount;
            ls.RefillCells(0);
        }
    }
}
