// Stand-in for the Unity engine's social API (Social, UnityEngine.SocialPlatforms): the local user
// is the one the active platform (the sign-in stand-in) hands in.
using System;

namespace UnityEngine {
    public static class Social {
        public static SocialPlatforms.ILocalUser localUser { get; internal set; }

        /// <summary>Achievement progress goes to the signed-in platform; without a user it is refused.</summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
            bool ok = localUser != null && localUser.authenticated;
            if (callback != null) callback(ok);
        }
    }
}

namespace UnityEngine.SocialPlatforms {
    public enum UserState {
        Online,
        Offline
    }

    public interface IUserProfile {
        string userName { get; }
        string id { get; }
        UserState state { get; }
    }

    public interface ILocalUser : IUserProfile {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }
}
