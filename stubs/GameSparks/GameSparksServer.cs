// Stand-in for the GameSparks SDK (the game's server is not rebuilt): GS, the SDK's connection state,
// and GameSparksServer, an in-process stand-in of the game's server (not part of the SDK) where the
// host registers the answers. The answer to a request arrives on the next frame through
// UnityEngine.Host.Post, as a real server's answer arrives later.
using System;
using System.Collections.Generic;

namespace GameSparks.Core
{
    public static class GS
    {
        /// <summary>Whether the service is reachable: always, here.</summary>
        public static bool Available { get; internal set; } = true;

        /// <summary>Raised when the service becomes reachable or is lost; it never changes here.</summary>
        public static event Action<bool> GameSparksAvailable;

        internal static void ResetAvailable()
        {
            Available = true;
            GameSparksAvailable = null;
        }
    }

    /// <summary>
    /// The host's side of the server. A handler is registered per request kind: the request class's name
    /// without "Request" ("AccountDetails", "DeviceAuthentication", "ChangeUserDetails", "Matchmaking"...),
    /// and for LogEventRequest and the LogEventRequest_* classes their event key ("GetPlayerInv",
    /// "UpgradeWeapon"...). It gets the request's data as sent (its "@class", e.g. ".LogEventRequest",
    /// "eventKey", each attribute under its own name, "displayName"...) and returns the answer's data as the
    /// real service would send it ({"scriptData": {...}}, {"error": {...}}, "userId", "currency1"...).
    /// </summary>
    public static class GameSparksServer
    {
        static readonly Dictionary<string, Func<GSData, GSData>> handlers = new Dictionary<string, Func<GSData, GSData>>();

        /// <summary>Every request's data, in the order sent (copies: what went over the wire).</summary>
        public static List<GSData> Sent { get; } = new List<GSData>();

        /// <summary>Registers (or with null removes) the answer for a request kind or event key.</summary>
        public static void Handle(string key, Func<GSData, GSData> handler)
        {
            if (handler == null) handlers.Remove(key);
            else handlers[key] = handler;
        }

        /// <summary>Removes every handler and forgets what was sent.</summary>
        public static void Clear()
        {
            handlers.Clear();
            Sent.Clear();
        }

        /// <summary>Clear, and GS back to available with no GameSparksAvailable listener (for a fresh test).</summary>
        public static void Reset()
        {
            Clear();
            GS.ResetAvailable();
            Api.Messages.MatchFoundMessage.Listener = null;
            Api.Messages.MatchNotFoundMessage.Listener = null;
        }

        /// <summary>The request kinds or event keys sent, in order ("AccountDetails", "GetPlayerInv"...).</summary>
        public static List<string> SentKeys()
        {
            return Sent.ConvertAll(KeyOf);
        }

        /// <summary>Parses JSON text (an object) into GSData, for handlers' answers.</summary>
        public static GSData Parse(string json)
        {
            return GSData.Parse(json);
        }

        /// <summary>GSData from any object: dictionaries, lists, GSData, anonymous objects, the game's data classes.</summary>
        public static GSData Data(object value)
        {
            if (value is string json) return Parse(json);
            if (GSData.Plain(value) is Dictionary<string, object> map) return new GSData(map);
            throw new ArgumentException("Not a JSON object: " + value);
        }

        /// <summary>A log event's answer: {"scriptData": scriptData}.</summary>
        public static GSData ScriptData(GSData scriptData)
        {
            return new GSData(new Dictionary<string, object> { { "scriptData", scriptData ?? new GSData() } });
        }

        /// <summary>An error answer: {"error": {"error": message}} ("timeout" takes the game's connection path).</summary>
        public static GSData Error(string message)
        {
            return new GSData(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "error", message } } } });
        }

        /// <summary>Pushes a message to the game on the next frame, as the server does: its "@class" is ".MatchFoundMessage" or ".MatchNotFoundMessage".</summary>
        public static void Push(GSData message)
        {
            GSData received = message.Copy();
            UnityEngine.Host.Post(() =>
            {
                if (received.GetString("@class") == ".MatchFoundMessage") Api.Messages.MatchFoundMessage.Listener?.Invoke(new Api.Messages.MatchFoundMessage(received));
                else Api.Messages.MatchNotFoundMessage.Listener?.Invoke(new Api.Messages.MatchNotFoundMessage(received));
            });
        }

        static string KeyOf(GSData request)
        {
            string key = request.GetString("eventKey");
            if (key != null) return key;
            string kind = request.GetString("@class") ?? string.Empty;
            return kind.TrimStart('.').Replace("Request", string.Empty);
        }

        internal static void Send(string key, GSData request, Action<GSData> deliver)
        {
            GSData sent = request.Copy();
            Sent.Add(sent);
            GSData received = sent.Copy();
            bool available = GS.Available;
            UnityEngine.Host.Post(() => deliver(Answer(key, received, available)));
        }

        static GSData Answer(string key, GSData request, bool available)
        {
            if (!available) return Error("timeout");
            Func<GSData, GSData> handler;
            if (key == null || !handlers.TryGetValue(key, out handler)) return Error(key + " not handled");
            GSData answer;
            try
            {
                answer = handler(request);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameSparksServer: the handler for " + key + " failed: " + e);
                return Error(key + " failed: " + e.Message);
            }
            return answer == null ? Error(key + " not handled") : answer.Copy();
        }
    }
}
