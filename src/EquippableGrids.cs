/*
 * Draws the cell grid for one equip side of a vehicle and works out where an attachment may be
 * dropped on it. Setup builds one image for each non-inactive cell of a GridState matrix, keeps a
 * copy of that matrix, and indexes the images by GridAxis in gridDict. ShowEquippable tints a
 * preview matrix over the cells, and HideEquippable restores the copied state. The GetShortest
 * methods pick the equippable cell whose image is nearest to a world point. Setup must run before
 * the other methods, because they read gridDict and originState.
 */
using Mech.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EquippableGrids : MonoBehaviour
{
    [SerializeField]
    private EquipSide side;
    [SerializeField]
    private GameObject gridPrefab;
    [SerializeField]
    private Transform gridParent;
    /// <summary>
    /// Parent position recorded by the first Setup. Every rebuild starts from it so the side offset
    /// is not applied twice.
    /// </summary>
    private Vector3 originParentPos = Vector3.zero;
    private bool originParentPosRecorded = false;
    /// <summary>
    /// Spacing between cell centers, in the parent's local units.
    /// </summary>
    private int unit = 65;
    private Dictionary<GridAxis, Image> gridDict;
    private List<Image> imageList;
    /// <summary>
    /// Copy of the matrix passed to Setup. HideEquippable restores colors from it, and
    /// GetShortestGridAxis uses it for its bounds.
    /// </summary>
    private GridState[,] originState;
    private Color defaultColor = new Color(0, 0, 0, 0.5f);
    private Color canUseColor = new Color(0, 1, 0, 0.5f);

    public void Setup(GridState[,] gridState)
    {
        if (this.gridDict == null)
            this.gridDict = new Dictionary<GridAxis, Image>();

        if (!this.originParentPosRecorded)
        {
            this.originParentPos = this.gridParent.localPosition;
            this.originParentPosRecorded = true;
        }

        // Clearing also moves the parent back to its recorded position, so a null matrix leaves an
        // empty grid at that position.
        this.ClearGridDict();

        if (gridState == null)
            return;

        // The matrix is copied cell by cell so that later changes to the caller's array don't
        // alter the restore state.
        this.originState = new GridState[gridState.GetLength(0), gridState.GetLength(1)];

        for (int i = 0; i < gridState.GetLength(0); i++)
        {
            for (int j = 0; j < gridState.GetLength(1); j++)
            {
                this.originState[i, j] = gridState[i, j];
            }
        }

        Image image = null;

        #region CaculateEdgeXY
        int sizeX = gridState.GetLength(0);
        int sizeY = gridState.GetLength(1);

        // The parent is shifted by the grid size: the left side moves left and down, the right
        // side only down. A 3 by 2 grid moves by (-130, -65) on the left and by (0, -65) on the
        // right.
        if (this.side == EquipSide.Left)
        {
            this.gridParent.localPosition =
            new Vector3(this.gridParent.localPosition.x - (unit * (sizeX - 1)),
                        this.gridParent.localPosition.y - (unit * (sizeY - 1)),
                        this.gridParent.localPosition.z);
        }
        else
        {
            this.gridParent.localPosition =
            new Vector3(this.gridParent.localPosition.x,
                        this.gridParent.localPosition.y - (unit * (sizeY - 1)),
                        this.gridParent.localPosition.z);
        }
        #endregion

        for (int i = 0; i < sizeX; i++)
        {
            for (int j = 0; j < sizeY; j++)
            {
                // Inactive cells get no image and no dictionary entry, so later lookups must check
                // ContainsKey.
                if (gridState[i, j] == GridState.Inactive)
                {
                    continue;
                }

                GameObject go = Instantiate(this.gridPrefab);
                go.transform.SetParent(this.gridParent);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = new Vector3(i * unit, j * unit, 0);

                image = go.GetComponent<Image>();
                // Setup passes true, so PendingToUse cells start in the default color.
                this.SetGridState(image, gridState[i, j], true);

                GridAxis gridAxis = new GridAxis(i, j);
                this.gridDict.Add(gridAxis, image);
            }
        }
    }

    public void ShowEquippable(PotentialEquippableGrids grids)
    {
        if (grids == null)
            return;

        // A preview with no equippable cells changes nothing, so the current tints stay.
        if (grids.EquippableGrids.Count <= 0)
            return;


        for (int i = 0; i < grids.PreviewGrids.GetLength(0); i++)
        {
            for (int j = 0; j < grids.PreviewGrids.GetLength(1); j++)
            {
                GridAxis gridAxis = new GridAxis(i, j);
                // Preview coordinates outside the built cells, or on inactive cells, are skipped.
                if (!this.gridDict.ContainsKey(gridAxis)) continue;

                // Passing false lets PendingToUse cells show canUseColor.
                this.SetGridState(this.gridDict[gridAxis], grids.PreviewGrids[i, j], false);
            }
        }
    }

    public void HideEquippable()
    {
        foreach (var kvp in this.gridDict)
        {
            // Restores every built cell from originState, so a cell the preview hid as Inactive
            // becomes visible again.
            this.SetGridState(kvp.Value, this.originState[kvp.Key.X, kvp.Key.Y], true);
        }
    }

    public Vector3 GetEquippedPositionByGridAxis(GridAxis axis)
    {
        if (this.gridDict.ContainsKey(axis))
        {
            return this.gridDict[axis].transform.position;
        }

        // Vector3.zero marks an axis that has no built cell.
        return Vector3.zero;
    }

    public Vector3 GetShortestGridPos(PotentialEquippableGrids grids, Vector3 pos)
    {
        if (grids == null)
            return Vector3.zero;

        if (grids.EquippableGrids == null)
            return Vector3.zero;

        // Returns Vector3.zero when the grids, their equippable list or any matching cell is
        // missing.
        this.imageList = this.SortGridListByPoint(grids, pos);

        if (this.imageList.Count <= 0)
            return Vector3.zero;

        return this.imageList[0].transform.position;
    }

    public GridAxis GetShortestGridAxis(PotentialEquippableGrids grids, Vector3 pos)
    {

        // The nearest image is mapped back to its axis by scanning every coordinate within
        // originState's bounds. UnequipAxis is returned when nothing matches.
        this.imageList = this.SortGridListByPoint(grids, pos);

        if (this.imageList.Count <= 0)
            return IxsaNia.Constants.Attachment.UnequipAxis;

        Image shortestImage = this.imageList[0];

        for (int i = 0; i < this.originState.GetLength(0); i++)
        {
            for (int j = 0; j < this.originState.GetLength(1); j++)
            {
                GridAxis _axis = new GridAxis(i, j);
                if (!this.gridDict.ContainsKey(_axis)) continue;
                if (this.gridDict[_axis] == shortestImage) return _axis;
            }
        }
        return IxsaNia.Constants.Attachment.UnequipAxis;
    }

    private List<Image> SortGridListByPoint(PotentialEquippableGrids grids, Vector3 point)
    {
        // Only cells whose axis is in the equippable list are candidates. The result is sorted by
        // world distance to the point, nearest first, and is also kept in imageList.
        Dictionary<GridAxis, Image> tempEquippableImages =
        this.gridDict.Where(x => grids.EquippableGrids.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);

        this.imageList = tempEquippableImages.Values.ToList();

        this.imageList = this.imageList.OrderBy(o =>
        Vector3.Distance(o.transform.position, point)).ToList();

        return this.imageList;
    }

    private void ClearGridDict()
    {
        foreach (var kvp in this.gridDict)
        {
            Destroy(kvp.Value.gameObject);
        }

        this.gridDict.Clear();

        this.gridParent.localPosition = originParentPos;
    }
	
    private void SetGridState(Image image, GridState state, bool ingnorePendingToUse = false)
    {
        // Inactive hides the image instead of coloring it.
        if (state == GridState.Inactive)
        {
            image.gameObject.SetActive(false);
            return;
        }
        // A cell hidden as Inactive is shown again when it gets any other state.
        if (image.gameObject.activeInHierarchy == false)
            image.gameObject.SetActive(true);

        // Using and Active share the default color. Only a PendingToUse cell during a preview gets
        // canUseColor.
        if (state == GridState.Using)
        {
            image.color = this.defaultColor;
        }
        else if (state == GridState.Active)
        {
            image.color = this.defaultColor;
        }
        else if (state == GridState.PendingToUse)
        {
            if (ingnorePendingToUse)
            {
                image.color = this.defaultColor;
            }
            else
            {
                image.color = this.canUseColor;
            }
        }
    }

}
