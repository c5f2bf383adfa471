using System.Collections.Generic;

namespace DraraVan
{
    /// <summary>
    /// The mechs on the field by team, one per pilot: a pilot's new mech replaces the previous one.
    /// TeamMechs is rebuilt on every change, so readers can keep the array they got.
    /// </summary>
    public class TeamControl
    {
        private const int TeamCount = 2;

        /// <summary>
        /// Indexed by team (0 or 1); entries can turn null once their mech object is destroyed.
        /// </summary>
        public Targetable[][] TeamMechs { get; private set; }

        private readonly List<Dictionary<string, Targetable>> mechsByPilot = new List<Dictionary<string, Targetable>>();

        public TeamControl()
        {
            TeamMechs = new Targetable[TeamCount][];
            for (int i = 0; i < TeamCount; i++)
            {
                TeamMechs[i] = new Targetable[0];
                mechsByPilot.Add(new Dictionary<string, Targetable>());
            }
        }

        public void AddMech(Targetable mech, int team, string pilotId)
        {
            if (team < 0)
            {
                return;
            }

            EnsureTeam(team);
            mechsByPilot[team][pilotId] = mech;
            RebuildTeam(team);
        }

        public void RemoveMech(int team, string pilotId)
        {
            if (team < 0 || team >= mechsByPilot.Count)
            {
                return;
            }

            if (mechsByPilot[team].Remove(pilotId))
            {
                RebuildTeam(team);
            }
        }

        /// <summary>
        /// Appends the pilot to its team's roster, growing the array (and the team list when needed),
        /// and gives the pilot its TeamSetup, which is also returned.
        /// </summary>
        public static TeamSetup AddToTeam(ref Pilot[][] teams, Pilot pilot, int team, int spawnPointIndex)
        {
            if (teams == null)
            {
                teams = new Pilot[0][];
            }

            if (team >= teams.Length)
            {
                int oldLength = teams.Length;
                System.Array.Resize(ref teams, team + 1);
                for (int i = oldLength; i < teams.Length; i++)
                {
                    teams[i] = new Pilot[0];
                }
            }

            Pilot[] members = teams[team] ?? new Pilot[0];
            System.Array.Resize(ref members, members.Length + 1);
            members[members.Length - 1] = pilot;
            teams[team] = members;

            TeamSetup setup = new TeamSetup(team, spawnPointIndex);
            pilot.TeamSetup = setup;
            return setup;
        }

        private void EnsureTeam(int team)
        {
            while (mechsByPilot.Count <= team)
            {
                mechsByPilot.Add(new Dictionary<string, Targetable>());
            }

            if (TeamMechs.Length < mechsByPilot.Count)
            {
                Targetable[][] teamMechs = TeamMechs;
                int oldLength = teamMechs.Length;
                System.Array.Resize(ref teamMechs, mechsByPilot.Count);
                for (int i = oldLength; i < teamMechs.Length; i++)
                {
                    teamMechs[i] = new Targetable[0];
                }
                TeamMechs = teamMechs;
            }
        }

        private void RebuildTeam(int team)
        {
            Targetable[] mechs = new Targetable[mechsByPilot[team].Count];
            mechsByPilot[team].Values.CopyTo(mechs, 0);
            TeamMechs[team] = mechs;
        }
    }
}
