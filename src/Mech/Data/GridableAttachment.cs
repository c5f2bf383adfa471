/*
 * Extends ExoPart with an array of GridAxis cells.
 */
using System;
using UnityEngine;

namespace Mech.Data
{
    [Serializable]
    public class GridableAttachment : ExoPart
    {
        public GridAxis[] Grids;
    }
}
