/*
 * Keeps the player's account state and game progress in step between encrypted PlayerPrefs and
 * PlayFab, and drives Facebook and email login, registration, display name changes, score
 * submission, leaderboards and coin purchases. Start reads cached login data and either logs in
 * again or loads progress locally. A successful login leads to LoadUserDataFromPlayFab, which
 * hands server data to ParseUserData and falls back to LoadUserDataFromPlayerPrefs when that data
 * is missing, stale or unreadable. Account fields are static, so every instance shares them, while
 * progress lives in the EzDataManager singleton and the item shop. UI flows learn the outcome
 * through Success or Failure game events.
 */
using System;
using Ez;
using Ez.DataManager;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;
using QuickEngine.Extensions;
using UnityEngine.UI;
using DoozyUI;

public class ConnectivityManager : MonoBehaviour
{
    /// <summary>
    /// Persisted under userhasaccount by SaveLoginData. Start uses it to decide between logging in
    /// again and a purely local load, and UserLoggedIn requires it as well as a live PlayFab
    /// session.
    /// </summary>
    private static bool _userHasAccount = false;
    public static bool UserHasAccount
    {
        get
        {
            return _userHasAccount;
        }
        set
        {
            _userHasAccount = value;
        }
    }

    /// <summary>
    /// Set from each successful login or registration result and written under playfabid;
    /// ClearLoginData leaves it unchanged.
    /// </summary>
    private static string _playfabID = string.Empty;
    public static string PlayfabID
    {
        get
        {
            return _playfabID;
        }
        set
        {
            _playfabID = value;
        }
    }

    /// <summary>
    /// Chooses the login path in Start: true means Facebook, false means the cached email and
    /// password.
    /// </summary>
    private static bool _useFBAuth = false;
    public static bool UseFBAuth
    {
        get
        {
            return _useFBAuth;
        }
        set
        {
            _useFBAuth = value;
        }
    }

    /// <summary>
    /// Held as plain text in memory only; SaveLoginData writes it encrypted and Start decrypts it
    /// before an automatic email login.
    /// </summary>
    private static string _password = string.Empty;
    public static string Password
    {
        get
        {
            return _password;
        }
        set
        {
            _password = value;
        }
    }

    private static string _email = string.Empty;
    public static string Email
    {
        get
        {
            return _email;
        }
        set
        {
            _email = value;
        }
    }

    /// <summary>
    /// Local save stamp read in Start; ParseUserData rejects server data older than it unless the
    /// load is forced.
    /// </summary>
    private DateTime lastLocalLogin;
    /// <summary>
    /// True until the first successful load, either from PlayFab or from PlayerPrefs. While it is
    /// true, a Facebook login is treated as the silent startup login, so failures fall back to
    /// local data instead of showing a notification.
    /// </summary>
    private bool isInitialDataLoad = true;
    /// <summary>
    /// Assigned in the inspector. GetLeaderboard writes every rank and table into it, and Start
    /// only logs an error when it is missing.
    /// </summary>
    public LeaderboardManager leaderboardManager;

    public bool UserLoggedIn
    {
        get
        {
            // The cached flag alone is not enough, since after a restart it is true before the new
            // login has finished; both must hold before any PlayFab call that depends on this is
            // made.
            return UserHasAccount && PlayFabClientAPI.IsClientLoggedIn();
        }
    }


    /// <summary>
    /// The TitleId must be set before either login request is sent, so it is assigned first. With
    /// an account, progress is loaded only after the asynchronous login answers; without one, the
    /// local load runs at once and finishes the initial load.
    /// </summary>
    private void Start()
    {
        if (leaderboardManager == null)
        {
            Debug.LogError("The connectivity manager needs a reference to the leaderboard manager!");
        }

        //Data loading fromp playerprefs
        PlayFabSettings.TitleId = Singleton<EzDataManager>.Instance.PlayFabGameID;
        isInitialDataLoad = true;
        Singleton<EzDataManager>.Instance.highScoreSubmitted = PPEHelper.ReadBool("highscoresubmitted", false);
        // The fixed early default makes any server stamp newer than it on a first run, so remote
        // data is accepted.
        lastLocalLogin = PPEHelper.ReadDate("lastlogin", new DateTime(2000, 1, 1));
        UserHasAccount = PPEHelper.ReadBool("userhasaccount", false);
        
        if (UserHasAccount)
        {
            PlayfabID = PPEHelper.ReadString("playfabid", string.Empty);
            UseFBAuth = PPEHelper.ReadBool("usefbauth", false);
            // Email credentials are only read for non-Facebook accounts; Facebook logins rely on
            // the SDK's own token.
            if (!UseFBAuth)
            {
                string encryptedPwd = PPEHelper.ReadString("password", string.Empty);
                try
                {
                    Password = PlayerPrefsElite.DecryptString(encryptedPwd);
                }
                catch (Exception ex)
                {
                    Password = ex.Message;
                }
                Email = PPEHelper.ReadString("email", string.Empty);
            }
            Singleton<EzDataManager>.Instance.displayName = PPEHelper.ReadString("displayname", string.Empty);
#region Fetching data from PlayFab
            if (UseFBAuth)
            {
                LoginWithFacebook();
            }
            else
            {
                LoginWithEmail();
            }
#endregion
        }
        else
        {
            LoadUserDataFromPlayerPrefs();
        }
        
        // Called with no callback; LoginWithFacebook does its own initialisation when it is
        // reached before the SDK is ready.
        FB.Init();
    }

    /// <summary>
    /// Writes progress under the same keys LoadUserDataFromPlayerPrefs reads, and stamps lastlogin
    /// with the current time so the next ParseUserData compares server data against this save.
    /// </summary>
    public void SaveUserDataLocally()
    {
        PlayerPrefsElite.SetInt("selectedwispid", Singleton<EzDataManager>.Instance.selectedWispId);
        PlayerPrefsElite.SetInt("currentlevel", Singleton<EzDataManager>.Instance.currentLevel);
        PlayerPrefsElite.SetInt("currencytotal", Singleton<EzDataManager>.Instance.currencyTotal);
        PlayerPrefsElite.SetInt("highscore", Singleton<EzDataManager>.Instance.highScore);
        PlayerPrefsElite.SetIntArray("itemstatusarrray", GameManager.Instance.itemShopManager.GetItemStatusArray());
        // ToBinary keeps the DateTime kind; ParseUserData turns the string back with
        // Convert.ToInt64 and DateTime.FromBinary.
        PlayerPrefsElite.SetString("lastlogin", DateTime.Now.ToBinary().ToString());
        PlayerPrefsElite.SetBoolean("highscoresubmitted", Singleton<EzDataManager>.Instance.highScoreSubmitted);
    }

    /// <summary>
    /// Saves variable user data to PlayFab and the Player data locally
    /// </summary>
    public void SaveUserData()
    {
        // Local data is written even when offline, so PlayerPrefs holds the latest progress
        // whether or not the upload below happens.
        SaveUserDataLocally();
        if (!UserLoggedIn)
        {
            return;
        }
        // Uses the same keys and lastlogin stamp as the local save. The item statuses are joined
        // with '|', which ParseUserData splits on, so both sides must use the same separator.
        var request = new UpdateUserDataRequest
            {
                Data = new Dictionary<string,string>
                {
                    {"currencytotal", Singleton<EzDataManager>.Instance.currencyTotal.ToString()},
                    {"currentlevel", Singleton<EzDataManager>.Instance.currentLevel.ToString()},
                    {"highscore", Singleton<EzDataManager>.Instance.highScore.ToString()},
                    {"itemstatusarrray", GameManager.Instance.itemShopManager.GetItemStatusArray().ToString("|")},
                    {"selectedwispid", Singleton<EzDataManager>.Instance.selectedWispId.ToString()},
                    {"lastlogin", DateTime.Now.ToBinary().ToString()}
                },
                Permission = UserDataPermission.Private
            };

        // No callbacks are passed, so nothing here reacts to the result of the upload.
        PlayFabClientAPI.UpdateUserData(request,
            null,
            null,
            null,
            null);
    }

    /// <summary>
    /// Loads variable user data from playfab and the user data from locally
    /// </summary>
    /// <param name="sendEventOnFinish">Whether to send doozy event on finish.</param>
    /// <param name="successEvent">Success event.</param>
    /// <param name="failureEvent">Failure event.</param>
    public void LoadUserDataFromPlayFab(bool sendEventOnFinish, string successEvent, string failureEvent)
    {
        // When offline, an automatic load falls back to PlayerPrefs, while a UI-driven load only
        // reports Failure and leaves current progress as it is.
        if (!UserLoggedIn)
        {
            if (!sendEventOnFinish)
            {
                LoadUserDataFromPlayerPrefs();
            }
            else
            {
                UIManager.SendGameEvent(failureEvent);
            }
            return;
        }
        var request = new GetUserDataRequest();
        PlayFabClientAPI.GetUserData(request,
        result =>
        {
            // sendEventOnFinish doubles as the force flag. A load started from the login UI takes
            // server data regardless of its time stamp, while an automatic load keeps newer local
            // data. A false result means the local data is used instead.
            if(!ParseUserData(result.Data, sendEventOnFinish))
            {
                LoadUserDataFromPlayerPrefs();
            }
            if(sendEventOnFinish)
            {
                UIManager.SendGameEvent(successEvent);
            }
            else
            {
            }
        },
        error =>
        {
            // Same split as the offline case: UI flows get Failure, automatic loads fall back to
            // local data.
            if(sendEventOnFinish)
            {
                UIManager.SendGameEvent(failureEvent);
            }
            else
            {
                LoadUserDataFromPlayerPrefs();
            }
        });
    }

    /// <summary>
    /// Parses the user data from playfab.
    /// </summary>
    /// <returns><c>true</c> on sucess, <c>false</c> otherwise.</returns>
    /// Force remote load basically means, load the data no matter what, do not compare the time stamps
    /// <param name="data">Data.</param>
    private bool ParseUserData(Dictionary<string, UserDataRecord> data, bool forceRemoteLoad)
    {
        // Each key is required. A missing key returns false, and a malformed number throws into
        // the catch, which also returns false. Only a full success saves locally and reports
        // DataFinishedLoading.
        try
        {
            UserDataRecord tempRecord;
            if(!data.TryGetValue("lastlogin", out tempRecord))
            {
                return false;
            }
            var remoteLastLogin = DateTime.FromBinary(Convert.ToInt64(tempRecord.Value));
            // Example: with a local stamp from today and a server stamp from yesterday, an
            // automatic load returns false here and the caller loads PlayerPrefs; a forced load
            // goes on and overwrites local progress.
            if(remoteLastLogin < lastLocalLogin && !forceRemoteLoad)
            {
                return false;
            }
            if(!data.TryGetValue("currentlevel", out tempRecord))
            {
                return false;
            }
            Singleton<EzDataManager>.Instance.currentLevel = int.Parse(tempRecord.Value);
            if(!data.TryGetValue("currencytotal", out tempRecord))
            {
                return false;
            }
            Singleton<EzDataManager>.Instance.currencyTotal = int.Parse(tempRecord.Value);
            if(!data.TryGetValue("highscore", out tempRecord))
            {
                return false;
            }
            Singleton<EzDataManager>.Instance.highScore = int.Parse(tempRecord.Value);
            if(!data.TryGetValue("selectedwispid", out tempRecord))
            {
                return false;
            }
            Singleton<EzDataManager>.Instance.selectedWispId = int.Parse(tempRecord.Value);
            if(!data.TryGetValue("itemstatusarrray", out tempRecord))
            {
                return false;
            }
            // A value of "1|0|1" becomes {1, 0, 1}; a single non-numeric part makes int.Parse
            // throw.
            var itemStatusArray = Array.ConvertAll<string, int>(tempRecord.Value.Split('|'), int.Parse);
            //First item is always unlocked so we ignore it
            for(int i = 1; i < itemStatusArray.Length; i++)
            {
                // Zero means locked and any other value means unlocked; with {1, 0, 1}, item 1 is
                // locked and item 2 unlocked.
                if(itemStatusArray[i] == 0)
                {
                    GameManager.Instance.itemShopManager.LockItem(i, false);
                }
                else
                {
                    GameManager.Instance.itemShopManager.UnlockItem(i, false);
                }
            }
            // Item 0 is skipped by the loop and unlocked here, whatever value was stored for it.
            GameManager.Instance.itemShopManager.UnlockItem(0, false);
        }
        catch (Exception)
        {
            return false;
        }
        // Saving right after a successful parse refreshes the local lastlogin stamp, so the next
        // automatic load compares against this moment.
        SaveUserDataLocally();
        GameManager.Instance.DataFinishedLoading();
        isInitialDataLoad = false;
        return true;
    }

    /// <summary>
    /// Fallback used when there is no account, when offline, or when server data is rejected. Every
    /// read has a default, so missing keys yield level 1, no currency, no high score and wisp 0.
    /// </summary>
    private void LoadUserDataFromPlayerPrefs()
    {
        //Avoid unncessary submits
        Singleton<EzDataManager>.Instance.highScoreSubmitted = PPEHelper.ReadBool("highscoresubmitted", false);
        Singleton<EzDataManager>.Instance.highScore = PPEHelper.ReadInt("highscore", 0);
        Singleton<EzDataManager>.Instance.currencyTotal = PPEHelper.ReadInt("currencytotal", 0);
        Singleton<EzDataManager>.Instance.currentLevel = PPEHelper.ReadInt("currentlevel", 1);
        // The default array has one zero per shop item, so without stored statuses every item
        // except item 0 ends up locked.
        var itemStatusArray = PPEHelper.ReadIntArray("itemstatusarrray", new int[GameManager.Instance.itemShopManager.GetNumberOfItems()]);
        for(int i = 1; i < itemStatusArray.Length; i++)
        {
            if(itemStatusArray[i] == 0)
            {
                GameManager.Instance.itemShopManager.LockItem(i, false);
            }
            else
            {
                GameManager.Instance.itemShopManager.UnlockItem(i, false);
            }
        }
        //First item always unlocked
        GameManager.Instance.itemShopManager.UnlockItem(0, false);
        Singleton<EzDataManager>.Instance.selectedWispId = PPEHelper.ReadInt("selectedwispid", 0);
        // Pushes the local state to PlayFab when logged in, so after a rejected server load the
        // local copy overwrites the server.
        SaveUserData();
        isInitialDataLoad = false;
        GameManager.Instance.DataFinishedLoading();
    }

    /// <summary>
    /// Logins to play fab with facebook account.
    /// </summary>
    public void LoginWithFacebook()
    {
        // FB.Init calls this method again once the SDK is ready, so the rest only runs with an
        // initialised SDK.
        if (!FB.IsInitialized)
        {
            FB.Init(LoginWithFacebook);
            return;
        }
        FB.ActivateApp();
        if (FB.IsLoggedIn)
        {
            PlayFabLoginWithFacebook();
        }
        else
        {
            // These permissions are requested when the user has no Facebook session yet; the
            // answer arrives in FBLoginCallback.
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, FBLoginCallback);
        }
    }

    private void FBLoginCallback(ILoginResult result)
    {
        // Success is judged by the SDK's login state rather than by fields of the result.
        if (FB.IsLoggedIn)
        {
            PlayFabLoginWithFacebook();
        }
        else
        {
            UIManager.ShowNotification("MessageNotification", 3f, false, "Login Failed!", result.Error);
            UIManager.SendGameEvent("Failure");
            ClearLoginData();
        }
    }

    private void PlayFabLoginWithFacebook()
    {
        // CreateAccount lets the first Facebook login create the PlayFab account.
        // GetUserAccountInfo is needed so that InfoResultPayload carries the display name read
        // below.
        LoginWithFacebookRequest request = new LoginWithFacebookRequest()
        {
            AccessToken = AccessToken.CurrentAccessToken.TokenString,
            CreateAccount=true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams { GetUserAccountInfo = true }
        };
        PlayFabClientAPI.LoginWithFacebook(request, delegate(LoginResult result)
        {
			UserHasAccount = true;
            UseFBAuth = true;
            PlayfabID = result.PlayFabId;
            Singleton<EzDataManager>.Instance.displayName = result.InfoResultPayload.AccountInfo.TitleInfo.DisplayName ?? string.Empty;
            SaveLoginData();
            // After startup, a Facebook login comes from the UI, so the load forces server data
            // and sends Success or Failure; during startup it loads silently.
            if (!isInitialDataLoad)
            {
                LoadUserDataFromPlayFab(true, "Success", "Failure");
            }
            else
            {
                LoadUserDataFromPlayFab(false, string.Empty, string.Empty);
            }
        },
        error =>
        {
            // During startup a failed login keeps the cached account flags and only loads local
            // progress.
            if (!isInitialDataLoad)
            {
                UIManager.ShowNotification("MessageNotification", 3f, false, "Login Failed!", error.ErrorMessage);
                UIManager.SendGameEvent("Failure");
                ClearLoginData();
            }
            else
            {
                //We are overwriting here, because theoritically at this point we should have server data
                LoadUserDataFromPlayerPrefs();
            }
        });
    }
    
    /// <summary>
    /// Logins to play fab with email and password
    /// </summary>
    /// <param name="getAuthInfoFromUI"
    ///  if input fields are expected to have login info>
    /// </param>
    public void LoginWithEmail(bool getAuthInfoFromUI = false)
    {
        // Cleared first so SaveLoginData records the email method when this login succeeds.
        UseFBAuth = false;

        // Without UI input, the Email and Password cached by Start are sent.
        if (getAuthInfoFromUI)
        {
            Email = Singleton<EzDataManager>.Instance.LoginEmail.GetComponent<InputField>().text;
            Password = Singleton<EzDataManager>.Instance.LoginPassword.GetComponent<InputField>().text;
        }
        LoginWithEmailAddressRequest request = new LoginWithEmailAddressRequest
        {
            Email = Email,
            Password = Password,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams { GetUserAccountInfo = true }
        };

        PlayFabClientAPI.LoginWithEmailAddress(request, delegate(LoginResult result)
        {
            UserHasAccount = true;
            Singleton<EzDataManager>.Instance.displayName = result.InfoResultPayload.AccountInfo.TitleInfo.DisplayName ?? string.Empty;
            PlayfabID = result.PlayFabId;
            SaveLoginData();
            //if we want to get new data
            if (getAuthInfoFromUI)
            {
                LoadUserDataFromPlayFab(true, "Success", "Failure");
            }
            //if login automatically on scene load
            else
            {
                LoadUserDataFromPlayFab(false, string.Empty, string.Empty);
            }
        },
        error =>
        {
            if (getAuthInfoFromUI)
            {
                UIManager.ShowNotification("MessageNotification", 3f, false, "Login Failed!", error.ErrorMessage);
                UIManager.SendGameEvent("Failure");
                ClearLoginData();
            }
            else
            {
                //We are overwriting here, because theoritically at this point we should have server data
                LoadUserDataFromPlayerPrefs();
            }
        });
    }
    
    /// <summary>
    /// Registers a new user to playfab
    /// </summary>
    public void RegisterNewUser()
    {
        // The form values become the cached credentials, and the success path persists them
        // through SaveLoginData.
        Email = Singleton<EzDataManager>.Instance.RegisterEmail.GetComponent<InputField>().text;
        Password= Singleton<EzDataManager>.Instance.RegisterPassword.GetComponent<InputField>().text;

        RegisterPlayFabUserRequest request = new RegisterPlayFabUserRequest
        {
            Email = Email,
            Password = Password,
            RequireBothUsernameAndEmail = false
        };

        PlayFabClientAPI.RegisterPlayFabUser(request, delegate(RegisterPlayFabUserResult result)
        {
			UserHasAccount = true;
            PlayfabID = result.PlayFabId;
            SaveLoginData();
            //Whatever data we have completely overwrites the server since it's a registry op
            SaveUserData();
            UIManager.SendGameEvent("Success");
        },
        error =>
        {
			// ClearLoginData below also wipes the email, password and display name.
			UserHasAccount = false;
            UIManager.ShowNotification("MessageNotification", 3f, false, "Registration Failed!", error.ErrorMessage);
            UIManager.SendGameEvent("Failure");
            ClearLoginData();
        });
    }

    /// <summary>
    /// Recovers the password by sending mail through playfab
    /// </summary>
    public void PasswordRecovery()
    {
        // Reads the login form's email field, so the address must be entered there before recovery
        // is requested.
        Email = Singleton<EzDataManager>.Instance.LoginEmail.GetComponent<InputField>().text;
        SendAccountRecoveryEmailRequest request = new SendAccountRecoveryEmailRequest
        {
            Email = Email,
            TitleId = Singleton<EzDataManager>.Instance.PlayFabGameID
        };

        PlayFabClientAPI.SendAccountRecoveryEmail(request, delegate(SendAccountRecoveryEmailResult result)
        {
            UIManager.ShowNotification("MessageNotification", 3f, false, "Email sent", "Please check your email account to change your password");
            UIManager.SendGameEvent("Success");
        },
        error =>
        {
            UIManager.ShowNotification("MessageNotification", 3f, false, "Password recovery failed", error.ErrorMessage);
            UIManager.SendGameEvent("Failure");
        });
    }

    public void Logout()
    {
        // Order matters here. ClearLoginData resets and persists the account fields, and DeleteAll
        // then removes the stored PlayerPrefs. The local load that follows rebuilds progress from
        // what remains, using each key's default when it is absent. Because UserHasAccount is
        // false by then, the SaveUserData inside that load does not reach PlayFab.
        ClearLoginData();
        PlayerPrefs.DeleteAll();
        LoadUserDataFromPlayerPrefs();
        UIManager.SendGameEvent("Success");
    }

    /// <summary>
    /// Resets credentials and persists the cleared state, so the next Start does a local load;
    /// PlayfabID and UseFBAuth keep their values.
    /// </summary>
    private void ClearLoginData()
    {
        UserHasAccount = false;
        Email = string.Empty;
        Singleton<EzDataManager>.Instance.displayName = string.Empty;
        Password = string.Empty;
        SaveLoginData();
    }

    private void SaveLoginData()
    {
        try
        {
            // The password is kept encrypted; Start reverses this with DecryptString before an
            // automatic email login.
            string encryptedPwd = PlayerPrefsElite.EncryptString(Password);   
            PlayerPrefsElite.SetString("password", encryptedPwd);
        }
        catch (Exception ex)
        {
            PlayerPrefsElite.SetString("password", ex.Message);
        }
        PlayerPrefsElite.SetString("playfabid", PlayfabID);
        PlayerPrefsElite.SetBoolean("usefbauth", UseFBAuth);
        PlayerPrefsElite.SetBoolean("userhasaccount", UserHasAccount);
        PlayerPrefsElite.SetString("email", Email);
        PlayerPrefsElite.SetString("displayname", Singleton<EzDataManager>.Instance.displayName);
    }

    /// <summary>
    /// Chooses the panel from the cached account flag only, so the account panel shows even while
    /// no PlayFab session is active.
    /// </summary>
    public void CheckIfUserLoggedIn()
    {
        if(UserHasAccount)
        {
            Singleton<EzDataManager>.Instance.RegisterLoginContainer.SetActive(false);
            Singleton<EzDataManager>.Instance.UserDataContainer.SetActive(true);
        }
        else
        {
            Singleton<EzDataManager>.Instance.UserDataContainer.SetActive(false);            
            Singleton<EzDataManager>.Instance.RegisterLoginContainer.SetActive(true);
        }
    }

    public void UpdateUserDisplayName()
    {
        if(!UserLoggedIn)
        {
            UIManager.ShowNotification("MessageNotification", 3f, false, "Update failed!", "Please check your internet connection!");
            UIManager.SendGameEvent("Failure");
            return;
        }
        var newName = Singleton<EzDataManager>.Instance.DisplayNameInputField.GetComponent<InputField>().text;
        // Names shorter than three characters are refused without a request, and the field is
        // reset to the current name.
        if(string.IsNullOrEmpty(newName) || newName.Length < 3)
        {
            UIManager.ShowNotification("MessageNotification", 3f, false, "Update failed!", "New name must have at least 3 characters!");
            Singleton<EzDataManager>.Instance.DisplayNameInputField.GetComponent<InputField>().text = Singleton<EzDataManager>.Instance.displayName;
            UIManager.SendGameEvent("Failure");
            return;
        }
        UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest { DisplayName = newName };
        PlayFabClientAPI.UpdateUserTitleDisplayName(request,
        result =>
        {
            // The server's answer is used rather than the typed text, and it is saved so the next
            // start shows it before logging in.
            Singleton<EzDataManager>.Instance.displayName = result.DisplayName ?? string.Empty;
            SaveLoginData();
            UIManager.ShowNotification("MessageNotification", 3f, false, "Success", "Username updated");
            UIManager.SendGameEvent("Success");
        },
        error =>
        {
            // Resetting the field keeps the UI showing the name the server still holds.
            Singleton<EzDataManager>.Instance.DisplayNameInputField.GetComponent<InputField>().text = Singleton<EzDataManager>.Instance.displayName;
            UIManager.ShowNotification("MessageNotification", 3f, false, "Update failed!", error.ErrorMessage);
            UIManager.SendGameEvent("Failure");
        });
    }

    public void SubmitUserScores()
    {
        // highScoreSubmitted is saved locally and, while it is true, stops repeat submissions.
        if (!UserLoggedIn || Singleton<EzDataManager>.Instance.highScoreSubmitted)
        {
            return;
        }
        // The arcade board ranks by high score and the classic board by current level.
        var request = new UpdatePlayerStatisticsRequest
            {
                Statistics = new List<StatisticUpdate>
                {
                    new StatisticUpdate
                    {
                        StatisticName = "LeaderboardArcade",
                        Value = Singleton<EzDataManager>.Instance.highScore
                    },
                    new StatisticUpdate
                    {
                        StatisticName = "LeaderboardClassic",
                        Value = Singleton<EzDataManager>.Instance.currentLevel
                    }
                }
            };

        PlayFabClientAPI.UpdatePlayerStatistics(request,
            result =>
            {
                Singleton<EzDataManager>.Instance.highScoreSubmitted = true;
                SaveUserDataLocally();
            },
            error =>
            {
                // A failure leaves the flag false, so a later call tries again.
                Singleton<EzDataManager>.Instance.highScoreSubmitted = false;
                SaveUserDataLocally();
            });
    }

    public void GetLeaderboard(string leaderboardName)
    {
        // Two requests run in parallel: the player's own rank and the top 100. Whichever success
        // arrives second sends Success; the first only sets this flag, which both callbacks
        // capture and share.
        bool finishedOperation = false;
        bool isClassicLeaderboard = leaderboardName.Equals("LeaderboardClassic");
        if (UserLoggedIn)
        {
            // With MaxResultsCount 1 the result holds just the player's own entry, read as index 0
            // below.
            var request = new GetLeaderboardAroundPlayerRequest { StatisticName = leaderboardName, MaxResultsCount = 1 };
            PlayFabClientAPI.GetLeaderboardAroundPlayer(request,
                result =>
                        {
                            if (isClassicLeaderboard)
                            {
                                // Position is zero-based, so the top place, Position 0, is shown
                                // as "1".
                                leaderboardManager.UpdatePlayerClassicRank((result.Leaderboard[0].Position + 1).ToString(),
                                    result.Leaderboard[0].DisplayName, result.Leaderboard[0].StatValue.ToString());
                            }
                            else
                            {
                                leaderboardManager.UpdatePlayerArcadeRank((result.Leaderboard[0].Position + 1).ToString(),
                                    result.Leaderboard[0].DisplayName, result.Leaderboard[0].StatValue.ToString());
                            }
                            if (finishedOperation)
                            {
                                UIManager.SendGameEvent("Success");
                            }
                            else
                            {
                                finishedOperation = true;
                            }
                        },
                error =>
                {
                    UIManager.ShowNotification("MessageNotification", 3f, false, "Could not retrieve leaderboard!", error.ErrorMessage);
                    UIManager.SendGameEvent("Failure");
                });
        }
        else
        {
            if (isClassicLeaderboard)
            {
                leaderboardManager.UpdatePlayerClassicRank("?", "Login to see your rank", "?");
            }
            else
            {
                leaderboardManager.UpdatePlayerArcadeRank("?", "Login to see your rank", "?");
            }
            // With no rank request sent, the flag is set now so the table request alone sends
            // Success.
            finishedOperation = true;
        }
        // Sent whether or not the player is logged in; entries start at position 0 and are capped
        // at 100.
        var reqLeaderboard = new GetLeaderboardRequest { StatisticName = leaderboardName, StartPosition = 0, MaxResultsCount = 100 };
        PlayFabClientAPI.GetLeaderboard(reqLeaderboard,
            result =>
            {
                if (isClassicLeaderboard)
                {
                    leaderboardManager.UpdateLeaderboardClassic(ToLeaderboardEntries(result.Leaderboard));
                }
                else
                {
                    leaderboardManager.UpdateLeaderboardArcade(ToLeaderboardEntries(result.Leaderboard));
                }
                if (finishedOperation)
                {
                    UIManager.SendGameEvent("Success");
                }
                else
                {
                    finishedOperation = true;
                }
            },
            error =>
            {
                UIManager.ShowNotification("MessageNotification", 3f, false, "Could not retrieve leaderboard!", error.ErrorMessage);
                UIManager.SendGameEvent("Failure");
            });
    }

    /// <summary>
    /// Copies client entries into the server model type that LeaderboardManager's table methods
    /// take; a null list gives an empty list.
    /// </summary>
    private static List<PlayFab.ServerModels.PlayerLeaderboardEntry> ToLeaderboardEntries(List<PlayFab.ClientModels.PlayerLeaderboardEntry> entries)
    {
        var converted = new List<PlayFab.ServerModels.PlayerLeaderboardEntry>();
        if (entries == null)
        {
            return converted;
        }
        foreach (var entry in entries)
        {
            converted.Add(new PlayFab.ServerModels.PlayerLeaderboardEntry
            {
                DisplayName = entry.DisplayName,
                PlayFabId = entry.PlayFabId,
                Position = entry.Position,
                StatValue = entry.StatValue
            });
        }
        return converted;
    }

    public void ItemPurchasedSuccessfully(Product product)
    {
        // Each known product adds its pack's coin value from EzDataManager and reports Success.
        switch (product.definition.id)
        {
            case "wisp_dream_dive_pack1":
                Singleton<EzDataManager>.Instance.currencyTotal += Singleton<EzDataManager>.Instance.CoinPack1Value;
                UIManager.SendGameEvent("Success");
                break;
            case "wisp_dream_dive_pack2":
                Singleton<EzDataManager>.Instance.currencyTotal += Singleton<EzDataManager>.Instance.CoinPack2Value;
                UIManager.SendGameEvent("Success");
                break;
            case "wisp_dream_dive_pack3":
                Singleton<EzDataManager>.Instance.currencyTotal += Singleton<EzDataManager>.Instance.CoinPack3Value;
                UIManager.SendGameEvent("Success");
                break;
            case "wisp_dream_dive_pack4":
                Singleton<EzDataManager>.Instance.currencyTotal += Singleton<EzDataManager>.Instance.CoinPack4Value;
                UIManager.SendGameEvent("Success");
                break;
            // An unknown product id only logs an error, sends no event and adds no coins.
            default:
                Debug.LogError("WTF? " + product.definition.id);
                break;
        }
        // Runs for every product, so the new total is saved locally and, when logged in, uploaded.
        SaveUserData();
    }

    public void ItemPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        // Unknown is shown as PurchasingUnavailable in the notification text.
        if(reason == PurchaseFailureReason.Unknown)
        {
            reason = PurchaseFailureReason.PurchasingUnavailable;
        }
        UIManager.ShowNotification("MessageNotification", 3f, false, "Purchase failed!", reason.ToString());
        UIManager.SendGameEvent("Failure");
    }
}
