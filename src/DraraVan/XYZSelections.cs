/*
 * Serializable on/off flags for each of the three axes.
 */
using System;

namespace DraraVan
{
    [Serializable]
    public struct XYZSelections
    {
        public bool X;
        public bool Y;
        public bool Z;
    }
}
