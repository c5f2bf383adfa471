// Stand-in for the Facebook SDK for Unity (Facebook.Unity; the sign-in service is not rebuilt): Init
// succeeds on the next frame; nobody is ever signed in, so a login answers on the next frame with
// IsLoggedIn false and no access token.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public interface ILoginResult
    {
    }

    public static class FB
    {
        sealed class LoginResult : ILoginResult
        {
        }

        static FB()
        {
            Host.ResetHooks += () => IsInitialized = false;
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return false; } }

        public static void Init(Action onInitComplete, Action<bool> onHideUnity)
        {
            Host.Post(() =>
            {
                IsInitialized = true;
                onInitComplete?.Invoke();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            Host.Post(() => callback?.Invoke(new LoginResult()));
        }
    }

    public class AccessToken
    {
        /// <summary>Null: nobody is signed in.</summary>
        public static AccessToken CurrentAccessToken { get { return null; } }

        public string TokenString { get; private set; }
    }
}
