// Stand-in for the GameSparks SDK (the game's server is not rebuilt): the responses the game reads.
// Each one wraps the data the server answered and reads its members by their wire names
// ("error", "scriptData", "userId", "displayName", "currencies", "currency1"...).
using GameSparks.Core;

namespace GameSparks.Core
{
    public abstract class GSTypedResponse
    {
        protected GSTypedResponse(GSData data)
        {
            BaseData = data ?? new GSData();
        }

        /// <summary>The whole answer as the server sent it.</summary>
        public GSData BaseData { get; }

        public string JSONString
        {
            get { return BaseData.JSON; }
        }

        public bool HasErrors
        {
            get { return BaseData.BaseData.TryGetValue("error", out object error) && error != null; }
        }

        /// <summary>The "error" object; a bare value is given as {"error": value}.</summary>
        public GSData Errors
        {
            get
            {
                if (!HasErrors) return null;
                GSData errors = BaseData.GetGSData("error");
                if (errors != null) return errors;
                var wrapped = new GSRequestData();
                wrapped.Put("error", BaseData.BaseData["error"]);
                return wrapped;
            }
        }

        /// <summary>The "scriptData" object, or null when the answer has none.</summary>
        public GSData ScriptData
        {
            get { return BaseData.GetGSData("scriptData"); }
        }
    }
}

namespace GameSparks.Api.Responses
{
    /// <summary>The answer to the sign-in requests (device, Facebook, Google, Game Center).</summary>
    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData data) : base(data) { }

        public string UserId { get { return BaseData.GetString("userId"); } }

        public bool? NewPlayer { get { return BaseData.GetBoolean("newPlayer"); } }
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        public AccountDetailsResponse(GSData data) : base(data) { }

        public string DisplayName { get { return BaseData.GetString("displayName"); } }

        public string UserId { get { return BaseData.GetString("userId"); } }

        /// <summary>The named currencies, e.g. {"RankPoints": 120}.</summary>
        public GSData Currencies { get { return BaseData.GetGSData("currencies"); } }

        public long? Currency1 { get { return BaseData.GetLong("currency1"); } }

        public long? Currency2 { get { return BaseData.GetLong("currency2"); } }

        public long? Currency3 { get { return BaseData.GetLong("currency3"); } }
    }

    public class ChangeUserDetailsResponse : GSTypedResponse
    {
        public ChangeUserDetailsResponse(GSData data) : base(data) { }
    }

    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData data) : base(data) { }
    }

    public class BuyVirtualGoodsResponse : GSTypedResponse
    {
        public BuyVirtualGoodsResponse(GSData data) : base(data) { }
    }

    public class MatchmakingResponse : GSTypedResponse
    {
        public MatchmakingResponse(GSData data) : base(data) { }
    }
}
