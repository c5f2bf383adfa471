// Stand-in for Photon's ExitGames.Client.Photon.Hashtable: a dictionary of object keys whose indexer
// gives null for a missing key instead of throwing.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }
    }
}
