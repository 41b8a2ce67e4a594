// Stand-in for the Facebook SDK for Unity (Facebook.Unity: FB, AccessToken, ILoginResult): no Facebook account can be signed in on
// this machine. Init succeeds at once; a login answers as a cancelled one and, since the game's FacebookProvider only looks at
// ILoginResult.Error, the cancellation is also said in Error, so that the caller stays signed out instead of taking a null token.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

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
        public AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }

        public string UserId { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            Debug.Log("FB -- initialized (stand-in: no Facebook account can be signed in here)");
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            string error = IsInitialized
                ? "Login cancelled: no Facebook account can be signed in on this machine"
                : "FB.Init() has to be called before FB.LogInWithReadPermissions()";
            Debug.Log("FB -- " + error);
            callback?.Invoke(new LoginResult(error, IsInitialized));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        private sealed class LoginResult : ILoginResult
        {
            public LoginResult(string error, bool cancelled)
            {
                Error = error;
                Cancelled = cancelled;
            }

            public AccessToken AccessToken => null;

            public string Error { get; }

            public bool Cancelled { get; }
        }
    }
}
