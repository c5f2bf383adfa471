// Stand-in for the LoopScrollRect plug-in (UnityEngine.UI.LoopScrollRect): a list that fills its cells
// from one prefab and sends each cell its index (ScrollCellIndex) and its entry of objectsToFill
// (ScrollCellContent). Nothing scrolls here, so every row exists at once instead of the visible few.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LoopScrollRect : UIBehaviour
    {
        /// <summary>Host: the cell prefab (the plug-in names it through its prefab source and pool).</summary>
        public GameObject cellPrefab;
        /// <summary>Host: the object the cells go under; this object's transform when unset.</summary>
        public RectTransform content;
        /// <summary>How many rows the list has; a negative count (the plug-in's endless list) makes none.</summary>
        public int totalCount;
        /// <summary>What each row shows; cell i gets objectsToFill[i] through ScrollCellContent.</summary>
        [NonSerialized] public object[] objectsToFill;
        /// <summary>The cells made so far, in row order; unused ones are kept inactive for reuse, as the plug-in pools them.</summary>
        [NonSerialized] readonly List<GameObject> cells = new List<GameObject>();

        /// <summary>
        /// Fills the list again: one active cell per row (0 to totalCount - 1), each sent ScrollCellIndex(row)
        /// and, when objectsToFill covers the row, ScrollCellContent(objectsToFill[row]). The plug-in would
        /// scroll so that row offset comes first; with every row present nothing moves.
        /// </summary>
        public void RefillCells(int offset)
        {
            cells.RemoveAll(c => c == null);
            Transform parent = content != null ? content : transform;
            int count = Math.Max(0, totalCount);
            for (int i = 0; i < count; i++)
            {
                if (i == cells.Count) cells.Add(Instantiate(cellPrefab, parent));
                var cell = cells[i];
                cell.SetActive(true);
                cell.SendMessage("ScrollCellIndex", i, SendMessageOptions.DontRequireReceiver);
                if (objectsToFill != null && i < objectsToFill.Length)
                {
                    cell.SendMessage("ScrollCellContent", objectsToFill[i], SendMessageOptions.DontRequireReceiver);
                }
            }
            for (int i = count; i < cells.Count; i++) cells[i].SetActive(false);
        }
    }
}
