// Stand-in for the Google Play Games plugin (GooglePlayGames.PlayGamesPlatform,
// GooglePlayGames.BasicApi.PlayGamesClientConfiguration): a sign-in service whose local user
// signs in as social.json's Google user on a later frame.
using System;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    // The requested scopes change nothing here: there is one user to sign in as.
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequireGooglePlus()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled;
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        public ILocalUser localUser => user;

        /// <summary>
        /// The configuration is dropped here; in the real plugin it sets up the client that
        /// Instance goes on to use.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        public static void Activate()
        {
            Social.Active = Instance;
        }

        public string GetUserImageUrl()
        {
            return user.authenticated ? SocialData.PhotoUrl(SocialData.Text(SocialData.Get("google")["imageUrl"])) : "";
        }
    }

    class PlayGamesLocalUser : ILocalUser
    {
        public string id { get; private set; } = "";
        public string userName { get; private set; } = "";
        public bool authenticated { get; private set; }

        /// <summary>
        /// Sign-in here always succeeds one frame later and shows no sign-in screen, whereas the
        /// real plugin can call back with false.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            PluginRunner.Later(() =>
            {
                JsonObject google = SocialData.Get("google");
                id = SocialData.Text(google["id"]);
                userName = SocialData.Text(google["userName"]);
                authenticated = true;
                if (PlayGamesPlatform.DebugLogEnabled)
                    Debug.Log("[Google] signed in as " + id + " " + userName);
                callback?.Invoke(true);
            });
        }
    }
}
