/*
 * Tests the account features by driving a Game with scripted commands and checking three things:
 * the notification and event lines in the returned output, Game.Data and the local prefs, and the
 * user data and statistics on PlayFab read through PlayFabClientAPI. The helpers make accounts
 * straight through the client API and then drop the client session, so the game under test starts
 * logged out and must log in by itself. Each test opens a new Game in a using block, and all
 * checks go through the static Game, Engine and ConnectivityManager members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EnhancedUI.EnhancedScroller;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests
{
    /// <summary>
    /// This is read through Game.Manager on each access rather than cached, so it follows whichever
    /// game is current.
    /// </summary>
    static ConnectivityManager Connectivity => Game.Manager.connectivityManager;

    /// <summary>
    /// Types the email and password into the named input fields, then raises WaitForRegistration
    /// and returns the run's output, where tests look for "event: Success" or "event: Failure". The
    /// default email matches the one Login types, so Register followed by Login reaches the same
    /// account.
    /// </summary>
    static string Register(Game game, string email = "me@example.com") =>
        game.Run("type RegisterEmail " + email, "type RegisterPassword secret1", "event WaitForRegistration");

    /// <summary>
    /// The email is fixed, and only the password varies between calls.
    /// </summary>
    static string Login(Game game, string password = "secret1") =>
        game.Run("type LoginEmail me@example.com", "type LoginPassword " + password, "event WaitForLogin");

    /// <summary>Server side: an account made through the client API, then the client logs out again.</summary>
    static string Account(string email, string name, Dictionary<string, string> data, int arcade = -1, int classic = -1)
    {
        // The id is read when the method returns, so the result callback must have run before
        // RegisterPlayFabUser returns. The error callback throws, so a failed registration fails
        // the test.
        string id = null;
        PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest { Email = email, Password = "secret1" }, r => id = r.PlayFabId, e => throw new Exception(e.ErrorMessage));
        // The name and data calls pass no callbacks and use the client session left by the
        // registration.
        if (name != null) PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, null, null);
        if (data != null) PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = data }, null, null);
        // An arcade value of -1 skips the statistics. Both statistics are written together, so
        // classic counts only when arcade is 0 or more.
        if (arcade >= 0) SetStats(arcade, classic);
        // Dropping the session makes Connectivity.UserLoggedIn false (see the last test), so the
        // game has to log in on its own.
        PlayFabClientAPI.ForgetAllCredentials();
        return id;
    }

    /// <summary>
    /// Writes both leaderboard statistics for whichever account the client is logged in as at that
    /// moment.
    /// </summary>
    static void SetStats(int arcade, int classic) => PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest
    {
        Statistics = new List<StatisticUpdate> { new StatisticUpdate { StatisticName = "LeaderboardArcade", Value = arcade }, new StatisticUpdate { StatisticName = "LeaderboardClassic", Value = classic } }
    }, null, null);

    /// <summary>
    /// Builds a server save record under the keys the game reads. The lastlogin value is
    /// DateTime.ToBinary as decimal text, and tests shift it by days to make the server data newer
    /// or older than the local save.
    /// </summary>
    static Dictionary<string, string> Save(int pearls, DateTime lastLogin) => new Dictionary<string, string>
    {
        { "currencytotal", pearls.ToString() }, { "currentlevel", "4" }, { "highscore", "9" },
        { "itemstatusarrray", "1|0|1|0|0|0|0|0" }, { "selectedwispid", "2" }, { "lastlogin", lastLogin.ToBinary().ToString() }
    };

    /// <summary>
    /// Returns null when the key is missing or when no result callback has run, since no error
    /// callback is given.
    /// </summary>
    static string ServerValue(string key)
    {
        string value = null;
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => value = r.Data.TryGetValue(key, out var v) ? v.Value : null, null);
        return value;
    }

    /// <summary>
    /// Produces one "name: rank displayname score" string per cell, for example "Cell 0: 1 Ann 30".
    /// </summary>
    static string[] Cells(string scroller) => Game.Find<EnhancedScroller>(scroller).GetComponentsInChildren<LeaderboardCellView>()
        .Select(c => c.name + ": " + c.RankText.text + " " + c.DisplayNameText.text + " " + c.ScoreText.text).ToArray();

    /// <summary>
    /// For the mode "Arcade" this reads ArcadePlayerRank, ArcadePlayerName and ArcadePlayerScore,
    /// giving for example "2 Mia 9".
    /// </summary>
    static string RankLine(string mode) => string.Join(" ", new[] { "PlayerRank", "PlayerName", "PlayerScore" }.Select(t => Game.Find<Text>(mode + t).text));

    [Fact]
    public void RegisterMakesTheAccountAndWritesTheLocalDataToTheServer()
    {
        using var game = new Game();
        // The local 42 set before registering must show up as the server's currencytotal.
        Game.Data.currencyTotal = 42;
        Assert.Contains("event: Success", Register(game));
        Assert.True(PlayerPrefsElite.GetBoolean("userhasaccount"));
        Assert.Equal("me@example.com", PlayerPrefsElite.GetString("email"));
        // The password is stored encrypted and decrypts back to the typed text.
        Assert.NotEqual("secret1", PlayerPrefsElite.GetString("password"));
        Assert.Equal("secret1", PlayerPrefsElite.DecryptString(PlayerPrefsElite.GetString("password")));
        Assert.Equal("42", ServerValue("currencytotal"));

        // A second registration with the same email fails, and that failure clears the local
        // account flag and the stored email.
        var output = Register(game);
        Assert.Contains("notification: Registration Failed!: Email address not available", output);
        Assert.Contains("event: Failure", output);
        Assert.False(PlayerPrefsElite.GetBoolean("userhasaccount"));
        Assert.Equal(string.Empty, PlayerPrefsElite.GetString("email"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LoginWithEmailLoadsTheServerDataOverTheLocalData()
    {
        using var game = new Game();
        // The server save is dated 30 days back, yet an explicit login still loads it. A restart
        // instead keeps the local save when the server data is older (see
        // StartKeepsTheLocalSave...).
        string id = Account("me@example.com", "Sailor", Save(42, DateTime.Now.AddDays(-30)));
        // The wrong password comes first, and this failure must leave no account and a blank
        // password.
        var output = Login(game, "wrongpw");
        Assert.Contains("notification: Login Failed!: Invalid email address or password", output);
        Assert.Contains("event: Failure", output);
        Assert.False(ConnectivityManager.UserHasAccount);
        Assert.Equal(string.Empty, ConnectivityManager.Password);

        Assert.Contains("event: Success", Login(game));
        Assert.Equal("Sailor", Game.Data.displayName);
        Assert.Equal(id, PlayerPrefsElite.GetString("playfabid"));
        Assert.Equal(42, Game.Data.currencyTotal);
        Assert.Equal(4, Game.Data.currentLevel);
        Assert.Equal(2, Game.Data.selectedWispId);
        Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0, 0 }, Game.Manager.itemShopManager.GetItemStatusArray());
        // Loaded server data is also written to the local prefs.
        Assert.Equal(42, PlayerPrefsElite.GetInt("currencytotal"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FacebookLoginMakesTheAccountOnceAndLoadsItsData()
    {
        using var game = new Game();
        Game.Data.currencyTotal = 7;
        // Pause stores the 7 pearls locally, and the first Facebook login then creates the account
        // and carries them to it.
        game.Run("pause");
        Assert.Contains("event: Success", game.Run("event WaitForFacebookLogin"));
        Assert.True(ConnectivityManager.UseFBAuth);
        Assert.True(Connectivity.UserLoggedIn);
        string id = ConnectivityManager.PlayfabID;

        // Logout resets the pearls to 0. The second Facebook login must reuse the same PlayFab id
        // and bring back 7.
        game.Run("event WaitForLogout");
        Assert.Equal(0, Game.Data.currencyTotal);
        Assert.Contains("event: Success", game.Run("event WaitForFacebookLogin"));
        Assert.Equal(id, ConnectivityManager.PlayfabID);
        Assert.Equal(7, Game.Data.currencyTotal);

        game.Run("restart");
        Assert.True(FB.IsInitialized);
        Assert.True(Connectivity.UserLoggedIn);
        Assert.Equal(id, ConnectivityManager.PlayfabID);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void StartLogsInAgainAndNewerServerDataWins()
    {
        using var game = new Game();
        Register(game);
        // Still logged in from Register, this writes a save dated tomorrow. Being newer than the
        // local save, it must win at restart.
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = Save(42, DateTime.Now.AddDays(1)) }, null, null);
        // Dropping the session makes the restart log in with the stored credentials.
        PlayFabClientAPI.ForgetAllCredentials();
        game.Run("restart");
        Assert.True(Connectivity.UserLoggedIn);
        Assert.Equal("secret1", ConnectivityManager.Password);
        Assert.Equal(42, Game.Data.currencyTotal);
        Assert.Equal(GameState.InMenu, GameManager.gameState);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void StartKeepsTheLocalSaveWhenTheServerDataIsOlderOrTheLoginFails()
    {
        using var game = new Game();
        Register(game);
        Game.Data.currencyTotal = 5;
        // This server save is dated yesterday, so after the restart the local 5 is kept and
        // written back to the server.
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = Save(42, DateTime.Now.AddDays(-1)) }, null, null);
        PlayFabClientAPI.ForgetAllCredentials();
        game.Run("restart");
        Assert.True(Connectivity.UserLoggedIn);
        Assert.Equal(5, Game.Data.currencyTotal);
        Assert.Equal("5", ServerValue("currencytotal"));

        // After this reset the restart's login fails, but the game still keeps the local 5 and
        // reaches InMenu.
        PlayFabServerStandIn.Reset();
        game.Run("restart");
        Assert.False(Connectivity.UserLoggedIn);
        Assert.Equal(5, Game.Data.currencyTotal);
        Assert.Equal(GameState.InMenu, GameManager.gameState);
    }

    [Fact]
    public void IncompleteOrBrokenServerDataIsRefused()
    {
        using var game = new Game();
        Game.Data.currencyTotal = 5;
        // Pause saves the 5 pearls locally before the login.
        game.Run("pause");
        var partial = Save(42, DateTime.Now.AddDays(1));
        // Without highscore the record is incomplete. The login still succeeds, but no field is
        // taken from it, so pearls stay at 5 and the level at 1.
        partial.Remove("highscore");
        Account("me@example.com", null, partial);
        Assert.Contains("event: Success", Login(game));
        Assert.Equal(5, Game.Data.currencyTotal);
        Assert.Equal(1, Game.Data.currentLevel);

        var broken = Save(42, DateTime.Now.AddDays(1));
        // An item status that cannot be parsed rejects the whole record, so selectedwispid stays 0
        // rather than 2.
        broken["itemstatusarrray"] = "1|x";
        Account("other@example.com", null, broken);
        // Only the email is typed here. The login relies on the password typed by the earlier
        // Login still being in its field.
        Assert.Contains("event: Success", game.Run("type LoginEmail other@example.com", "event WaitForLogin"));
        Assert.Equal(5, Game.Data.currencyTotal);
        Assert.Equal(0, Game.Data.selectedWispId);
    }

    [Fact]
    public void PasswordRecoveryMailsAKnownAddressOnly()
    {
        using var game = new Game();
        Account("me@example.com", null, null);
        // Recovery uses only the email field, and an unknown address gives a Failure event.
        var output = game.Run("type LoginEmail me@example.com", "event WaitForPasswordRecovery");
        Assert.Contains("notification: Email sent:", output);
        Assert.Contains("event: Success", output);
        output = game.Run("type LoginEmail who@example.com", "event WaitForPasswordRecovery");
        Assert.Contains("notification: Password recovery failed: Invalid email address", output);
        Assert.Contains("event: Failure", output);
    }

    [Fact]
    public void DisplayNameIsSetOnTheServerAndKept()
    {
        using var game = new Game();
        Register(game);
        Assert.Contains("notification: Success: Username updated", game.Run("type DisplayNameInputField Sailor", "event WaitForUsernameUpdate"));
        Assert.Equal("Sailor", Game.Data.displayName);
        Assert.Equal("Sailor", PlayerPrefsElite.GetString("displayname"));
        // With the name set, the arcade rank line shows rank 1, the new name and score 0.
        game.Run("event GetLeaderboardArcade");
        Assert.Equal("1 Sailor 0", RankLine("Arcade"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DisplayNameNeedsThreeCharactersALoginAndTheServersConsent()
    {
        using var game = new Game();
        // Before any login, the update fails with the connection message.
        Assert.Contains("Update failed!: Please check your internet connection!", game.Run("type DisplayNameInputField Sailor", "event WaitForUsernameUpdate"));
        Register(game);
        // Setting Sailor first lets the checks below confirm that each failed update puts the
        // field text back to it.
        game.Run("type DisplayNameInputField Sailor", "event WaitForUsernameUpdate");

        // Two characters are refused by the game's own check, with its own message.
        var output = game.Run("type DisplayNameInputField Al", "event WaitForUsernameUpdate");
        Assert.Contains("notification: Update failed!: New name must have at least 3 characters!", output);
        Assert.Contains("event: Failure", output);
        Assert.Equal("Sailor", Game.Find<InputField>("DisplayNameInputField").text);

        // Twenty-six characters pass the game's check but get the server's 3 to 25 message.
        output = game.Run("type DisplayNameInputField " + new string('A', 26), "event WaitForUsernameUpdate");
        Assert.Contains("notification: Update failed!: Display name must be between 3 and 25 characters.", output);
        Assert.Contains("event: Failure", output);
        Assert.Equal("Sailor", Game.Find<InputField>("DisplayNameInputField").text);
    }

    [Fact]
    public void LogoutClearsTheLoginAndReloadsTheDefaults()
    {
        using var game = new Game();
        Register(game);
        // Buying an item and setting these fields gives non-default values, so the reset done by
        // logout can be seen.
        game.Run("event BuyItem_0");
        (Game.Data.currencyTotal, Game.Data.currentLevel, Game.Data.highScore) = (42, 3, 9);
        Assert.Contains("event: Success", game.Run("event WaitForLogout"));
        Assert.False(ConnectivityManager.UserHasAccount);
        // Password and email are gone from the raw PlayerPrefs, and the defaults are saved, with
        // currentlevel at 1.
        Assert.False(PlayerPrefs.HasKey("password"));
        Assert.False(PlayerPrefs.HasKey("email"));
        Assert.Equal((0, 1, 0, 0), (Game.Data.selectedWispId, Game.Data.currentLevel, Game.Data.currencyTotal, Game.Data.highScore));
        Assert.Equal(1, PlayerPrefsElite.GetInt("currentlevel"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CheckLoginShowsTheAccountPanelOrTheLoginPanel()
    {
        using var game = new Game();
        game.Run("event CheckLogin");
        Assert.True(Game.Data.RegisterLoginContainer.activeSelf);
        Assert.False(Game.Data.UserDataContainer.activeSelf);
        Register(game);
        game.Run("event CheckLogin");
        Assert.False(Game.Data.RegisterLoginContainer.activeSelf);
        Assert.True(Game.Data.UserDataContainer.activeSelf);
    }

    [Fact]
    public void PauseFocusAndQuitSaveLocallyAndToTheServerButNotWhileInitializing()
    {
        using var game = new Game();
        Register(game);
        // Each command gets its own pearl count (11, 12, 13), so each step's local and server save
        // can be told apart.
        foreach (var (command, pearls) in new[] { ("pause", 11), ("focus off", 12), ("restart", 13) })
        {
            Game.Data.currencyTotal = pearls;
            game.Run(command);
            Assert.Equal(pearls, PlayerPrefsElite.GetInt("currencytotal"));
            Assert.Equal(pearls.ToString(), ServerValue("currencytotal"));
        }

        // While initializing, neither pause nor focus off saves anything, so both stores keep 13.
        GameManager.gameState = GameState.Initializing;
        Game.Data.currencyTotal = 99;
        game.Run("pause", "focus off");
        Assert.Equal(13, PlayerPrefsElite.GetInt("currencytotal"));
        Assert.Equal("13", ServerValue("currencytotal"));
    }

    [Fact]
    public void LeaderboardsShowTheTopListAndThePlayersRank()
    {
        using var game = new Game();
        // Ann has 30 arcade and 8 classic and Bob has 5 and 2. Mia has no statistics given here,
        // yet she ranks with 9 arcade and 4 classic, the highscore and currentlevel of her save.
        Account("ann@example.com", "Ann", null, 30, 8);
        Account("bob@example.com", "Bob", null, 5, 2);
        Account("me@example.com", "Mia", Save(0, DateTime.Now));
        Login(game);
        Assert.EndsWith("event: Success\n", game.Run("event GetLeaderboardArcade"));
        Assert.Equal(new[] { "Cell 0: 1 Ann 30", "Cell 1: 2 Mia 9", "Cell 2: 3 Bob 5" }, Cells("ArcadeScroller"));
        Assert.Equal("2 Mia 9", RankLine("Arcade"));

        // After logout the classic list still loads, but the rank line shows the login prompt.
        game.Run("event WaitForLogout");
        Assert.EndsWith("event: Success\n", game.Run("event GetLeaderboardClassic"));
        Assert.Equal(new[] { "Cell 0: 1 Ann 8", "Cell 1: 2 Mia 4", "Cell 2: 3 Bob 2" }, Cells("ClassicScroller"));
        Assert.Equal("? Login to see your rank ?", RankLine("Classic"));
        // Classic cells show their score in a text object named "Level".
        Assert.Equal("Level", Engine.Find("ClassicScroller").GetComponentInChildren<LeaderboardCellView>().ScoreText.name);
        // Reloading the arcade scroller rebuilds the same three cells.
        Game.Find<EnhancedScroller>("ArcadeScroller").ReloadData();
        Assert.Equal(new[] { "Cell 0: 1 Ann 30", "Cell 1: 2 Mia 9", "Cell 2: 3 Bob 5" }, Cells("ArcadeScroller"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ScrollerJumpsToItsTargetOnShowAndShowsTheArrowsByPosition()
    {
        using var game = new Game();
        // Makes five accounts, P0 to P4, with both statistics equal to their index.
        for (int i = 0; i < 5; i++) Account("p" + i + "@example.com", "P" + i, null, i, i);
        game.Run("event GetLeaderboardArcade");
        // The target index is set before the panel is shown. After showing, the top arrow is
        // visible and the bottom arrow hidden.
        Game.Find<ScrollerManager>("LeaderboardArcadePanel").targetScrollIndex = 4;
        game.Run("show LeaderboardArcadePanel", "wait 0.05");
        var top = Engine.Find("ArcadeTopArrow");
        var bottom = Engine.Find("ArcadeBottomArrow");
        Assert.Equal((true, false), (top.activeSelf, bottom.activeSelf));
        // Scroll position 0.05 should hide the top arrow and show the bottom one. Position 0.5
        // should show both.
        foreach (var (position, topShown, bottomShown) in new[] { ("0.05", false, true), ("0.5", true, true) })
        {
            game.Run("scroll ArcadeScroller " + position, "wait 0.05");
            Assert.Equal((topShown, bottomShown), (top.activeSelf, bottom.activeSelf));
        }
    }

    [Fact]
    public void BeatenHighScoresAndClassicLevelsAreSubmittedOnce()
    {
        using var game = new Game();
        Register(game);
        game.Run("event PlayClassic", "event ResetGame");
        // With the wisp's collider off, five taps with 3-second waits are expected to raise
        // classic to level 2 and submit it.
        Game.Manager.gameplayManager.wisp.GetComponent<Collider2D>().enabled = false;
        for (int i = 0; i < 5; i++) game.Run("tap", "wait 3");
        Assert.Equal(2, Game.Data.currentLevel);
        Assert.True(Game.Data.highScoreSubmitted);

        game.Run("event PlayArcade", "event ResetGame");
        var wisp = Game.Manager.gameplayManager.wisp;
        wisp.GetComponent<Collider2D>().enabled = false;
        // One tap with the collider off, then one with it on, then an Anchor spawned at the wisp's
        // position. Together these must make a high score of 1.
        game.Run("tap", "wait 3");
        wisp.GetComponent<Collider2D>().enabled = true;
        game.Run("tap", "wait 0.4");
        game.Run(string.Format(CultureInfo.InvariantCulture, "spawn Anchor {0} {1}", wisp.transform.position.x, wisp.transform.position.y), "wait 0.1");
        Assert.Equal(1, Game.Data.highScore);
        Assert.True(Game.Data.highScoreSubmitted);
        game.Run("event GetLeaderboardArcade", "event GetLeaderboardClassic");
        // With no display name set, the name shows as "Select a username". The arcade score is 1
        // and the classic level is 2.
        Assert.Equal("1 Select a username 1", RankLine("Arcade"));
        Assert.Equal("1 Select a username 2", RankLine("Classic"));

        // Server statistics of 50 stay after the restart. The lower local score does not replace
        // them.
        SetStats(50, 50);
        game.Run("restart");
        game.Run("event GetLeaderboardArcade");
        Assert.Equal("1 Select a username 50", RankLine("Arcade"));

        // Without a session the classic level reached is not submitted. The next restart logs in
        // and submits it, and classic then shows 3.
        PlayFabClientAPI.ForgetAllCredentials();
        game.Run("event PlayClassic", "event ResetGame");
        Game.Manager.gameplayManager.wisp.GetComponent<Collider2D>().enabled = false;
        for (int i = 0; i < 5; i++) game.Run("tap", "wait 3");
        Assert.False(Game.Data.highScoreSubmitted);
        game.Run("restart", "event GetLeaderboardClassic");
        Assert.True(Game.Data.highScoreSubmitted);
        Assert.Equal("1 Select a username 3", RankLine("Classic"));
    }

    [Fact]
    public void UserLoggedInNeedsAnAccountAndALoggedInClient()
    {
        using var game = new Game();
        Assert.False(Connectivity.UserLoggedIn);
        Register(game);
        Assert.True(Connectivity.UserLoggedIn);

        PlayFabClientAPI.ForgetAllCredentials();
        Assert.False(Connectivity.UserLoggedIn);

        Login(game);
        // After logout the client session still exists, but UserLoggedIn is false because it also
        // needs the account.
        game.Run("event WaitForLogout");
        Assert.True(PlayFabClientAPI.IsClientLoggedIn());
        Assert.False(Connectivity.UserLoggedIn);
    }
}
