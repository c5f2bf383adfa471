// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi) and Unity's Social API
// (UnityEngine.Social, UnityEngine.SocialPlatforms; the sign-in service is not rebuilt): never signed
// in; Authenticate answers false on the next frame.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                return this;
            }

            public Builder RequestIdToken()
            {
                return this;
            }

            public Builder RequestEmail()
            {
                return this;
            }

            /// <summary>
            /// Every request made on the builder is ignored; Build gives an empty configuration.
            /// </summary>
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void Authenticate(Action<bool> callback)
        {
            Host.Post(() => callback(false));
        }

        /// <summary>Null: nobody is signed in.</summary>
        public string GetServerAuthCode()
        {
            return null;
        }

        public void SignOut()
        {
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class LocalUser : SocialPlatforms.ILocalUser
        {
            public bool authenticated { get { return false; } }
        }

        public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
    }
}
