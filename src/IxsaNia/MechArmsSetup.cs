/*
 * Parents attachment parts to a mech's side anchors and places them by grid cell at 2 units per
 * cell, with unit scale and no local rotation.
 */
using UnityEngine;
using Mech.Data;

namespace IxsaNia
{
	public class MechArmsSetup : MonoBehaviour
	{
		public Transform Front;
		public Transform Back;
		public Transform Left;
		public Transform Right;
		public Transform Spine;
		public Transform ArmsRoot;
		public Transform AudioListener;
		float baseUnit = 2f;

		void AttachToMech(Transform side, Transform part)
		{
			part.parent = side;
			part.localScale = Vector3.one;
			part.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// Left, Right are inverted.
		/// </summary>
		public void AttachToLeft(Transform part, GridAxis grid, int matrixWidth)
		{
			// Goes to the Right anchor and mirrors X across the grid width: width 3 and cell (1,
			// 2) give (4, 4, 0).
			AttachToMech(Right, part);
			part.localPosition = new Vector3(matrixWidth * this.baseUnit - grid.X * this.baseUnit, grid.Y * this.baseUnit, 0);
		}

		public void AttachToRight(Transform part, GridAxis grid)
		{
			AttachToMech(Left, part);
			// The other sides negate X, so cell (2, 1) sits at (-4, 2, 0).
			part.localPosition = new Vector3(-grid.X * this.baseUnit, grid.Y * this.baseUnit, 0);
		}

		public void AttachToFront(Transform part, GridAxis grid)
		{
			AttachToMech(Front, part);
			part.localPosition = new Vector3(-grid.X * baseUnit, grid.Y * baseUnit, 0);
		}

		public void AttachToBack(Transform part, GridAxis grid)
		{
			AttachToMech(Back, part);
			part.localPosition = new Vector3(-grid.X * baseUnit, grid.Y * baseUnit, 0);
		}
	}
}
