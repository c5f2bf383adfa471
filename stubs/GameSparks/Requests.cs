// Stand-in for the GameSparks SDK (the game's server is not rebuilt): the requests the game sends.
// Each Set* method puts its value in the request's data under the wire name; Send hands the data to
// GameSparksServer, whose answer comes back as the typed response on a later frame.
using System;
using GameSparks.Api.Responses;

namespace GameSparks.Core
{
    public abstract class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse
    {
        readonly string kind;
        protected readonly GSRequestData request = new GSRequestData();

        /// <param name="kind">The request class's name without "Request" (the server's key unless an event key is set).</param>
        protected GSTypedRequest(string kind)
        {
            this.kind = kind;
            request.AddString("@class", "." + kind + "Request");
        }

        protected TRequest Set(string name, object value)
        {
            request.Put(name, value);
            return (TRequest)this;
        }

        /// <summary>The answer, error or not, goes to the callback.</summary>
        public void Send(Action<TResponse> callback)
        {
            Send(callback, callback);
        }

        /// <summary>An answer without error goes to success, one with an error to error.</summary>
        public void Send(Action<TResponse> success, Action<TResponse> error)
        {
            string key = request.GetString("eventKey") ?? kind;
            GameSparksServer.Send(key, request, answer =>
            {
                var response = (TResponse)Activator.CreateInstance(typeof(TResponse), answer);
                Action<TResponse> callback = response.HasErrors ? error : success;
                if (callback != null) callback(response);
            });
        }
    }
}

namespace GameSparks.Api.Requests
{
    using GameSparks.Core;

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base("DeviceAuthentication") { }

        public DeviceAuthenticationRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest() : base("FacebookConnect") { }

        public FacebookConnectRequest SetAccessToken(string accessToken) { return Set("accessToken", accessToken); }
    }

    public class GooglePlusConnectRequest : GSTypedRequest<GooglePlusConnectRequest, AuthenticationResponse>
    {
        public GooglePlusConnectRequest() : base("GooglePlusConnect") { }

        public GooglePlusConnectRequest SetCode(string code) { return Set("code", code); }
    }

    public class GameCenterConnectRequest : GSTypedRequest<GameCenterConnectRequest, AuthenticationResponse>
    {
        public GameCenterConnectRequest() : base("GameCenterConnect") { }

        public GameCenterConnectRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }

        public GameCenterConnectRequest SetExternalPlayerId(string externalPlayerId) { return Set("externalPlayerId", externalPlayerId); }

        public GameCenterConnectRequest SetPublicKeyUrl(string publicKeyUrl) { return Set("publicKeyUrl", publicKeyUrl); }

        public GameCenterConnectRequest SetSalt(string salt) { return Set("salt", salt); }

        public GameCenterConnectRequest SetSignature(string signature) { return Set("signature", signature); }

        public GameCenterConnectRequest SetTimestamp(long timestamp) { return Set("timestamp", timestamp); }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
        public AccountDetailsRequest() : base("AccountDetails") { }
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest() : base("ChangeUserDetails") { }

        public ChangeUserDetailsRequest SetDisplayName(string displayName) { return Set("displayName", displayName); }
    }

    public class BuyVirtualGoodsRequest : GSTypedRequest<BuyVirtualGoodsRequest, BuyVirtualGoodsResponse>
    {
        public BuyVirtualGoodsRequest() : base("BuyVirtualGoods") { }

        public BuyVirtualGoodsRequest SetShortCode(string shortCode) { return Set("shortCode", shortCode); }

        public BuyVirtualGoodsRequest SetQuantity(long quantity) { return Set("quantity", quantity); }

        public BuyVirtualGoodsRequest SetCurrencyType(long currencyType) { return Set("currencyType", currencyType); }
    }

    public class MatchmakingRequest : GSTypedRequest<MatchmakingRequest, MatchmakingResponse>
    {
        public MatchmakingRequest() : base("Matchmaking") { }

        public MatchmakingRequest SetMatchShortCode(string matchShortCode) { return Set("matchShortCode", matchShortCode); }

        public MatchmakingRequest SetMatchGroup(string matchGroup) { return Set("matchGroup", matchGroup); }

        public MatchmakingRequest SetSkill(long skill) { return Set("skill", skill); }
    }

    /// <summary>A script event: the server's key is its event key; each attribute goes in under its own name.</summary>
    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base("LogEvent") { }

        public LogEventRequest SetEventKey(string eventKey) { return Set("eventKey", eventKey); }

        public LogEventRequest SetEventAttribute(string name, string value) { return Set(name, value); }

        public LogEventRequest SetEventAttribute(string name, long value) { return Set(name, value); }
    }

    /// <summary>The game's own event "GetPlayerInv" (no attributes).</summary>
    public class LogEventRequest_GetPlayerInv : GSTypedRequest<LogEventRequest_GetPlayerInv, LogEventResponse>
    {
        public LogEventRequest_GetPlayerInv() : base("LogEvent")
        {
            request.AddString("eventKey", "GetPlayerInv");
        }
    }

    /// <summary>The game's own event "GetNpcList" with its attribute "matchId".</summary>
    public class LogEventRequest_GetNpcList : GSTypedRequest<LogEventRequest_GetNpcList, LogEventResponse>
    {
        public LogEventRequest_GetNpcList() : base("LogEvent")
        {
            request.AddString("eventKey", "GetNpcList");
        }

        public LogEventRequest_GetNpcList Set_matchId(string matchId) { return Set("matchId", matchId); }
    }
}
