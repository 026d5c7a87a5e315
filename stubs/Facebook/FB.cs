// Stand-in for the Facebook SDK for Unity (sign-in through Facebook): an in-memory
// Facebook with one user. Init and login answer at once; login grants an access
// token that the PlayFab stand-in can check through FB.TryGetUserId.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
        string Error { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        internal string UserId { get; private set; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    internal sealed class FacebookLoginResult : ILoginResult
    {
        public string Error { get; set; }
    }

    public static class FB
    {
        // The one Facebook user of this stand-in.
        private const string UserIdOfTheUser = "10150000000000001";

        // Tokens granted so far (token -> Facebook user id); they stay valid across app restarts.
        private static readonly Dictionary<string, string> grantedTokens = new Dictionary<string, string>();
        private static readonly Random random = new Random();

        static FB()
        {
            UnityEngine.Engine.Cleared += Reset;
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init()
        {
            Init(null);
        }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        // App-event logging for Facebook analytics; nothing to record here.
        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string token = NewToken();
            grantedTokens[token] = UserIdOfTheUser;
            AccessToken.CurrentAccessToken = new AccessToken(token, UserIdOfTheUser);
            callback?.Invoke(new FacebookLoginResult());
        }

        // On quit (an app restart) it forgets init and the current login.
        public static void Reset()
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
        }

        // For the PlayFab stand-in: is this a token Facebook granted, and whose is it?
        internal static bool TryGetUserId(string token, out string userId)
        {
            userId = null;
            return token != null && grantedTokens.TryGetValue(token, out userId);
        }

        private static string NewToken()
        {
            var bytes = new byte[24];
            random.NextBytes(bytes);
            return "EAAB" + Convert.ToBase64String(bytes).Replace('+', 'x').Replace('/', 'y').TrimEnd('=');
        }
    }
}
