// Stand-in for the GameSparks SDK (the game's server is not rebuilt): the messages the server pushes
// without a request (a match found or not found), raised through GameSparksServer.Push.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public class MatchFoundMessage : GSTypedResponse
    {
        public static Action<MatchFoundMessage> Listener;

        public MatchFoundMessage(GSData data) : base(data) { }

        public string MatchId { get { return BaseData.GetString("matchId"); } }

        public List<_Participant> Participants
        {
            get { return BaseData.GetGSDataList("participants")?.ConvertAll(p => new _Participant(p)); }
        }

        public class _Participant : GSTypedResponse
        {
            public _Participant(GSData data) : base(data) { }

            public string Id { get { return BaseData.GetString("id"); } }

            public string DisplayName { get { return BaseData.GetString("displayName"); } }

            public int? PeerId { get { return BaseData.GetInt("peerId"); } }

            public GSData ParticipantData { get { return BaseData.GetGSData("participantData"); } }
        }
    }

    public class MatchNotFoundMessage : GSTypedResponse
    {
        public static Action<MatchNotFoundMessage> Listener;

        public MatchNotFoundMessage(GSData data) : base(data) { }
    }
}
