// Stand-in for the Google Play Games plugin (sign-in). There is no account here: sign-in answers
// Host.SignInSeconds later and fails unless the host (a test) has set Host.SignedInUser.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames {
    public class PlayGamesPlatform {
        public static bool DebugLogEnabled { get; set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { }

        /// <summary>
        /// Each call returns a new platform and puts in a fresh signed-out user, unlike the plugin,
        /// whose Activate activates its one shared instance.
        /// </summary>
        public static PlayGamesPlatform Activate() {
            Social.localUser = new PlayGamesLocalUser();
            return new PlayGamesPlatform();
        }
    }

    class PlayGamesLocalUser : ILocalUser {
        public string userName { get; private set; } = string.Empty;
        public string id { get; private set; } = string.Empty;
        public bool authenticated { get; private set; }

        public UserState state {
            get { return authenticated ? UserState.Online : UserState.Offline; }
        }

        public void Authenticate(Action<bool> callback) {
            Host.After(Host.SignInSeconds, () => {
                authenticated = Host.SignedInUser != null;
                userName = id = Host.SignedInUser ?? string.Empty;
                callback(authenticated);
            });
        }
    }
}

namespace GooglePlayGames.BasicApi {
    public struct PlayGamesClientConfiguration {
        public class Builder {
            public PlayGamesClientConfiguration Build() {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame { }

namespace GooglePlayGames.OurUtils { }
