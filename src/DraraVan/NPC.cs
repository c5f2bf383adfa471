using Mech.Data;

namespace DraraVan
{
    /// <summary>
    /// A bot the server picked for the match: its pilot id, shown name and mechs, read from the
    /// "GetNpcList" answer.
    /// </summary>
    public class NPC
    {
        public string Id;
        public string Name;
        public PlayerMech[] Mechs;
    }
}
