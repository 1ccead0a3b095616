// Stand-in for the Facebook Unity SDK (Facebook.Unity): init, login as one local user, logout and
// the access token. Logins answer on a later frame; FB.NextLoginCancelled makes the next one cancelled.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        const string tokenPrefix = "local-token-";

        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }

        internal static void Set(string userId)
        {
            CurrentAccessToken = userId == null ? null : new AccessToken { TokenString = tokenPrefix + userId };
        }

        /// <summary>The user a token was issued to (null for a token this stand-in did not issue).</summary>
        internal static string UserIdOf(string tokenString)
        {
            return tokenString != null && tokenString.StartsWith(tokenPrefix) ? tokenString.Substring(tokenPrefix.Length) : null;
        }
    }

    class LocalLoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        /// <summary>The id every successful login gets (the same local user each time).</summary>
        const string localUserId = "1000000000000001";

        /// <summary>Stand-in switch: the next login is cancelled (cleared when used).</summary>
        public static bool NextLoginCancelled;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init()
        {
            IsInitialized = true;
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            StubEngine.Later(() => {
                var result = new LocalLoginResult();
                if (NextLoginCancelled) {
                    NextLoginCancelled = false;
                    result.Cancelled = true;
                } else {
                    AccessToken.Set(localUserId);
                    result.AccessToken = AccessToken.CurrentAccessToken;
                }
                Debug.Log("[Facebook] login " + (result.Cancelled ? "cancelled" : "as " + localUserId));
                if (callback != null) {
                    callback(result);
                }
            });
        }

        public static void LogOut()
        {
            AccessToken.Set(null);
        }
    }
}
