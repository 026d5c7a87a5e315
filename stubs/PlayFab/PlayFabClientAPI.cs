// Stand-in for the PlayFab client SDK (a game's server and sign-in service): an in-memory
// server with e-mail/password and Facebook accounts, per-player data, display names,
// statistics and leaderboards. Every call answers synchronously, before it returns.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>
        /// Nothing in this stub reads TitleId, whereas the real SDK's sign-in and registration
        /// calls throw when no title id is set.
        /// </summary>
        public static string TitleId;
    }

    /// <summary>
    /// This error carries only ErrorMessage, whereas the SDK's PlayFabError also has an error code,
    /// HTTP status, error details and GenerateErrorReport.
    /// </summary>
    public class PlayFabError
    {
        public string ErrorMessage;
    }

    // The server side: accounts, their data and statistics. Reset empties it (for tests).
    public static class PlayFabServerStandIn
    {
        internal sealed class Account
        {
            public string PlayFabId;
            public string Email;
            public string Password;
            public string FacebookUserId;
            public string DisplayName;
            public readonly Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
            public readonly Dictionary<string, long> StatOrder = new Dictionary<string, long>();
            public readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
        }

        internal static readonly List<Account> Accounts = new List<Account>();
        private static readonly Random random = new Random();
        private static long statUpdates;

        public static void Reset()
        {
            Accounts.Clear();
            statUpdates = 0;
            PlayFabClientAPI.ForgetAllCredentials();
        }

        internal static Account ByEmail(string email)
        {
            return Accounts.FirstOrDefault(a => a.Email != null && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        internal static Account ById(string playFabId)
        {
            return Accounts.FirstOrDefault(a => a.PlayFabId == playFabId);
        }

        internal static Account Create()
        {
            string id;
            do
            {
                id = random.NextInt64(long.MinValue, long.MaxValue).ToString("X16");
            }
            while (ById(id) != null);
            var account = new Account { PlayFabId = id };
            Accounts.Add(account);
            return account;
        }

        internal static void SetStat(Account account, string name, int value)
        {
            account.Stats[name] = value;
            account.StatOrder[name] = ++statUpdates;
        }

        // Everyone holding the statistic, best first; equal values keep the order they were reached in.
        internal static List<Account> Ranking(string name)
        {
            return Accounts.Where(a => a.Stats.ContainsKey(name))
                .OrderByDescending(a => a.Stats[name])
                .ThenBy(a => a.StatOrder[name])
                .ToList();
        }
    }

    internal sealed class PlayFabFailure : Exception
    {
        public PlayFabFailure(string message) : base(message)
        {
        }
    }

    public static class PlayFabClientAPI
    {
        private static string sessionPlayFabId;

        static PlayFabClientAPI()
        {
            UnityEngine.Engine.Cleared += ForgetAllCredentials;
        }

        public static bool IsClientLoggedIn()
        {
            return Session() != null;
        }

        // On quit (an app restart) the client forgets its login, the accounts stay on the server.
        public static void ForgetAllCredentials()
        {
            sessionPlayFabId = null;
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, false, () =>
            {
                string email = request.Email;
                string password = request.Password;
                if (!LooksLikeEmail(email))
                {
                    throw new PlayFabFailure("Invalid email address");
                }
                if (password == null || password.Length < 6 || password.Length > 100)
                {
                    throw new PlayFabFailure("Password must be between 6 and 100 characters.");
                }
                if (PlayFabServerStandIn.ByEmail(email) != null)
                {
                    throw new PlayFabFailure("Email address not available");
                }
                var account = PlayFabServerStandIn.Create();
                account.Email = email;
                account.Password = password;
                sessionPlayFabId = account.PlayFabId;
                return new RegisterPlayFabUserResult { PlayFabId = account.PlayFabId };
            });
        }

        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, false, () =>
            {
                var account = request.Email == null ? null : PlayFabServerStandIn.ByEmail(request.Email);
                if (account == null || account.Password != request.Password)
                {
                    throw new PlayFabFailure("Invalid email address or password");
                }
                return LogIn(account, request.InfoRequestParameters);
            });
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, false, () =>
            {
                string facebookUserId;
                if (!FB.TryGetUserId(request.AccessToken, out facebookUserId))
                {
                    throw new PlayFabFailure("Invalid Facebook token");
                }
                var account = PlayFabServerStandIn.Accounts.FirstOrDefault(a => a.FacebookUserId == facebookUserId);
                if (account == null)
                {
                    if (request.CreateAccount != true)
                    {
                        throw new PlayFabFailure("User not found");
                    }
                    account = PlayFabServerStandIn.Create();
                    account.FacebookUserId = facebookUserId;
                }
                return LogIn(account, request.InfoRequestParameters);
            });
        }

        public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request, Action<SendAccountRecoveryEmailResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, false, () =>
            {
                var account = request.Email == null ? null : PlayFabServerStandIn.ByEmail(request.Email);
                if (account == null)
                {
                    throw new PlayFabFailure("Invalid email address");
                }
                Console.WriteLine("playfab: recovery e-mail sent to " + account.Email);
                return new SendAccountRecoveryEmailResult();
            });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                var account = Session();
                if (request.Data != null)
                {
                    foreach (var pair in request.Data)
                    {
                        account.Data[pair.Key] = new UserDataRecord { Value = pair.Value };
                    }
                }
                return new UpdateUserDataResult();
            });
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                var data = new Dictionary<string, UserDataRecord>();
                foreach (var pair in Session().Data)
                {
                    data[pair.Key] = new UserDataRecord { Value = pair.Value.Value };
                }
                return new GetUserDataResult { Data = data };
            });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                string name = request.DisplayName;
                if (name == null || name.Length < 3 || name.Length > 25)
                {
                    throw new PlayFabFailure("Display name must be between 3 and 25 characters.");
                }
                Session().DisplayName = name;
                return new UpdateUserTitleDisplayNameResult { DisplayName = name };
            });
        }

        /// <summary>
        /// This stub takes every statistic update the client sends, whereas the PlayFab service
        /// rejects client-side statistic updates unless the title's settings allow them.
        /// </summary>
        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                if (request.Statistics == null || request.Statistics.Count == 0 || request.Statistics.Any(s => string.IsNullOrEmpty(s?.StatisticName)))
                {
                    throw new PlayFabFailure("Invalid input parameters");
                }
                var account = Session();
                foreach (var update in request.Statistics)
                {
                    PlayFabServerStandIn.SetStat(account, update.StatisticName, update.Value);
                }
                return new UpdatePlayerStatisticsResult();
            });
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                string name = request.StatisticName;
                var account = Session();
                var ranking = PlayFabServerStandIn.Ranking(name);
                if (!ranking.Contains(account))
                {
                    ranking.Add(account);
                }
                int count = Math.Clamp(request.MaxResultsCount ?? 10, 1, 100);
                int start = Math.Max(0, ranking.IndexOf(account) - (count - 1) / 2);
                start = Math.Max(0, Math.Min(start, ranking.Count - count));
                return new GetLeaderboardAroundPlayerResult { Leaderboard = Entries(ranking, name, start, count) };
            });
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // This stub answers GetLeaderboard without a login, whereas the SDK needs a logged-in
            // client for this call, as it does for every client call except sign-in, registration
            // and account recovery.
            Answer(resultCallback, errorCallback, false, () =>
            {
                string name = request.StatisticName;
                int start = Math.Max(0, request.StartPosition);
                int count = Math.Clamp(request.MaxResultsCount ?? 10, 1, 100);
                return new GetLeaderboardResult { Leaderboard = Entries(PlayFabServerStandIn.Ranking(name), name, start, count) };
            });
        }

        private static PlayFabServerStandIn.Account Session()
        {
            return sessionPlayFabId == null ? null : PlayFabServerStandIn.ById(sessionPlayFabId);
        }

        private static LoginResult LogIn(PlayFabServerStandIn.Account account, GetPlayerCombinedInfoRequestParams info)
        {
            sessionPlayFabId = account.PlayFabId;
            var result = new LoginResult { PlayFabId = account.PlayFabId };
            if (info != null)
            {
                result.InfoResultPayload = new GetPlayerCombinedInfoResultPayload();
                if (info.GetUserAccountInfo)
                {
                    result.InfoResultPayload.AccountInfo = new UserAccountInfo { TitleInfo = new UserTitleInfo { DisplayName = account.DisplayName } };
                }
            }
            return result;
        }

        private static List<PlayerLeaderboardEntry> Entries(List<PlayFabServerStandIn.Account> ranking, string name, int start, int count)
        {
            var entries = new List<PlayerLeaderboardEntry>();
            for (int i = start; i < ranking.Count && i < start + count; i++)
            {
                int value;
                ranking[i].Stats.TryGetValue(name, out value);
                entries.Add(new PlayerLeaderboardEntry { DisplayName = ranking[i].DisplayName, PlayFabId = ranking[i].PlayFabId, Position = i, StatValue = value });
            }
            return entries;
        }

        private static bool LooksLikeEmail(string text)
        {
            if (string.IsNullOrEmpty(text) || text.Any(char.IsWhiteSpace))
            {
                return false;
            }
            int at = text.IndexOf('@');
            int dot = text.LastIndexOf('.');
            return at > 0 && at == text.LastIndexOf('@') && dot > at + 1 && dot < text.Length - 1;
        }

        // Runs one call on the server; a failure goes to the error callback, otherwise the result to the result callback.
        private static void Answer<TResult>(Action<TResult> resultCallback, Action<PlayFabError> errorCallback, bool needsLogin, Func<TResult> work)
        {
            TResult result;
            try
            {
                // Here a missing login goes to the error callback, whereas the SDK throws a
                // PlayFabException from the call itself and runs no callback.
                if (needsLogin && Session() == null)
                {
                    throw new PlayFabFailure("Must be logged in to call this method");
                }
                result = work();
            }
            catch (PlayFabFailure failure)
            {
                errorCallback?.Invoke(new PlayFabError { ErrorMessage = failure.Message });
                return;
            }
            resultCallback?.Invoke(result);
        }
    }
}
