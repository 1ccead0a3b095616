// Stand-in for the PlayFab client SDK (PlayFab): login with a Facebook token, player statistics,
// user data and title data. Calls answer on a later frame; all state lives in one JSON file
// (PlayFabSettings.StatePath), apart from the game's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>Stand-in setting: the file holding accounts, user data, statistics and title data.</summary>
        public static string StatePath = Path.Combine(Path.GetTempPath(), "playfab-standin.json");

        /// <summary>Stand-in setting: title data "VersionData"; by default read from PlayFab/VersionData.json.</summary>
        public static string VersionDataJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFab", "VersionData.json"));
    }

    public enum PlayFabErrorCode
    {
        NotAuthenticated,
        InvalidFacebookToken
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public string GenerateErrorReport()
        {
            return Error + ": " + ErrorMessage;
        }
    }

    public static class PlayFabClientAPI
    {
        class Player
        {
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        }

        class State
        {
            public Dictionary<string, string> Accounts = new Dictionary<string, string>(); // Facebook id -> PlayFab id
            public Dictionary<string, Player> Players = new Dictionary<string, Player>();
            public Dictionary<string, string> TitleData = new Dictionary<string, string>();
        }

        class Failure : Exception
        {
            public readonly PlayFabError Error;
            public Failure(PlayFabErrorCode code, string message) { Error = new PlayFabError { Error = code, ErrorMessage = message }; }
        }

        static string sessionPlayFabId;

        public static void ForgetAllCredentials()
        {
            sessionPlayFabId = null;
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, true, state => {
                var facebookId = Facebook.Unity.AccessToken.UserIdOf(request.AccessToken);
                if (facebookId == null) {
                    throw new Failure(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook access token");
                }
                string playFabId;
                // CreateAccount is ignored: an unknown Facebook id always gets a new account here,
                // where PlayFab answers with an AccountNotFound error unless CreateAccount is
                // true.
                if (!state.Accounts.TryGetValue(facebookId, out playFabId)) {
                    playFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
                    state.Accounts[facebookId] = playFabId;
                    state.Players[playFabId] = new Player();
                }
                sessionPlayFabId = playFabId;
                return new LoginResult();
            });
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, true, state => {
                var player = Session(state);
                // Always accepted here; PlayFab refuses client statistic updates unless the title
                // allows clients to post them.
                foreach (var update in request.Statistics) {
                    player.Statistics[update.StatisticName] = update.Value;
                }
                return new UpdatePlayerStatisticsResult();
            });
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, false, state => new GetUserDataResult { Data = Pick(Session(state).Data, request.Keys) });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, true, state => {
                var player = Session(state);
                foreach (var pair in request.Data) {
                    player.Data[pair.Key] = new UserDataRecord { Value = pair.Value };
                }
                return new UpdateUserDataResult();
            });
        }

        /// <summary>Title data can be read without a login.</summary>
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // No session is checked here, while PlayFab's client GetTitleData needs a logged-in
            // player.
            Answer(resultCallback, errorCallback, false, state => new GetTitleDataResult { Data = Pick(state.TitleData, request.Keys) });
        }

        /// <summary>
        /// PlayFab returns every key when Keys is null; here Keys must list the keys wanted, and
        /// only those that exist come back.
        /// </summary>
        static Dictionary<string, T> Pick<T>(Dictionary<string, T> data, List<string> keys)
        {
            return data.Where(pair => keys.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        static Player Session(State state)
        {
            Player player;
            if (sessionPlayFabId == null || !state.Players.TryGetValue(sessionPlayFabId, out player)) {
                throw new Failure(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
            }
            return player;
        }

        static void Answer<T>(Action<T> resultCallback, Action<PlayFabError> errorCallback, bool writes, Func<State, T> work)
        {
            StubEngine.Later(() => {
                var path = PlayFabSettings.StatePath;
                var state = File.Exists(path) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(path)) : new State();
                if (PlayFabSettings.VersionDataJson != null) {
                    state.TitleData["VersionData"] = PlayFabSettings.VersionDataJson;
                }
                T result;
                try {
                    result = work(state);
                } catch (Failure failure) {
                    if (errorCallback != null) {
                        errorCallback(failure.Error);
                    }
                    return;
                }
                if (writes) {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    File.WriteAllText(path, JsonConvert.SerializeObject(state, Formatting.Indented));
                }
                if (resultCallback != null) {
                    resultCallback(result);
                }
            });
        }
    }
}
