/*
 * Central singleton that routes string game events from the UI into game state changes and into
 * audio, shop, gameplay, account and ad calls. Awake keeps only the singleton instance and finds
 * the sub-managers among its children. DataFinishedLoading must run once user data has loaded, to
 * apply the saved wisp, enter the menu state and signal the UI state machine. The static gameState
 * gates saving, which is skipped while still Initializing. Game and score counters since the last
 * interstitial decide when the next one may show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using DarkTonic.MasterAudio;
using QuickEngine.Common;
using Ez.DataManager;
using DoozyUI;
using Ez.Pooly;

public class GameManager
: Singleton < GameManager >
{
	public AudioMixerSnapshot SnapshotInMenu;
	public AudioMixerSnapshot SnapshotInGame;
	public AudioMixerSnapshot SnapshotInGameWispMoving;
	public AudioMixerSnapshot SnapshotEndGame;
	public float SnapshotTransitionDuration = 0.3f;
	/// <summary>
	/// Raised by RefreshSelectedWispColor whenever the selected wisp changes, so listeners can
	/// recolour themselves.
	/// </summary>
	public UnityEvent OnSelectWisp = new UnityEvent();

	[Space( 20 )] public PlayMakerFSM uiFSM;
	public PoolySpawner backgroundFishSpawner;
	[Space( 5 )] public bool debug = false;
	[HideInInspector] public ConnectivityManager connectivityManager;
	[HideInInspector] public ItemShopManager itemShopManager;
	[HideInInspector] public AdManager adManager;
	[HideInInspector] public GameplayManager gameplayManager;

	public const string GAME_EVENT_PLAY_IN_MENU_MUSIC = "PlayInMenu";
	public const string GAME_EVENT_PLAY_IN_GAME_MUSIC = "PlayInGame";
	public const string GAME_EVENT_PLAY_END_GAME_MUSIC = "PlayEndGame";

	public const string GAME_EVENT_PLAY_CLASSIC_MODE = "PlayClassic";
	public const string GAME_EVENT_PLAY_ARCADE_MODE = "PlayArcade";

	public const string GAME_EVENT_RESET_GAME = "ResetGame";
	public const string GAME_EVENT_RESET_WISP = "ResetWisp";

	public const string GAME_EVENT_PAUSE_GAME = "PauseGame";
	public const string GAME_EVENT_UNPAUSE_GAME = "UnpauseGame";
	public const string GAME_EVENT_START_GAME = "StartGame";
	public const string GAME_EVENT_LEVEL_END = "LevelEnd";
	public const string GAME_EVENT_LEVEL_COMPLETED = "LevelCompleted";
	public const string GAME_EVENT_NEW_HIGH_SCORE = "NewHighScore";
	public const string GAME_EVENT_GAME_STATE_IN_MENU = "InMenu";
	public const string GAME_EVENT_CONTINUE_GAME = "ContinueGame";

	public const string GAME_EVENT_CLEAR_GAME_AREA = "ClearGameArea";

	public const string GAME_EVENT_START_SPAWN_BACKGROUND_FISH = "StartSpawnBackgroundFish";
	public const string GAME_EVENT_STOP_SPAWN_BACKGROUND_FISH = "StopSpawnBackgroundFish";

	public const string GAME_EVENT_GET_LEADERBOARD_CLASSIC = "GetLeaderboardClassic";
	public const string GAME_EVENT_GET_LEADERBOARD_ARCADE = "GetLeaderboardArcade";

	public const string GAME_EVENT_SHOW_INTERSTITIAL = "ShowInterstitial";
	public const string GAME_EVENT_SHOW_AD = "ShowRewardedVideoAd";

	public const string GAME_EVENT_PRIVACY_POLICY = "PrivacyPolicy";
	public const string GAME_EVENT_RATE_APP = "RateApp";

	public const string GAME_EVENT_CHECK_LOGIN = "CheckLogin";
	public const string GAME_EVENT_WAIT_FOR_REGISTRATION = "WaitForRegistration";
	public const string GAME_EVENT_WAIT_FOR_LOGIN = "WaitForLogin";
	public const string GAME_EVENT_WAIT_FOR_FACEBOOK_LOGIN = "WaitForFacebookLogin";
	public const string GAME_EVENT_WAIT_FOR_USERNAME_UPDATE = "WaitForUsernameUpdate";
	public const string GAME_EVENT_WAIT_FOR_PASSWORD_RECOVERY = "WaitForPasswordRecovery";
	public const string GAME_EVENT_WAIT_FOR_LOGOUT = "WaitForLogout";

	/// <summary>
	/// Static and public, so it is shared by every instance and readable without one.
	/// </summary>
	public static GameState gameState = GameState.Initializing;

	protected GameManager () {}
	
	private float initialPlaylistMasterVolume = 0;
	/// <summary>
	/// Counters since the last shown interstitial; both clear only when an ad actually shows.
	/// </summary>
	private int gamesPlayedAfterAd = 0;
	private int scoreObtainedAfterAd = 0;
	private static Dictionary<string, int> gf;

	public const string GAME_EVENT_SLOWDOWN = "SlowDown";
	public const string GAME_EVENT_RESUME_NORMAL_SPEED = "ResumeNormalSpeed";

	/* #region Awake, Start, Update
	* -------------------------------------
	*/
	private void Awake()
	{
		// A duplicate destroys only this component, not its GameObject, and returns before it can
		// reset the shared static state.
		if ( this != Instance )
		{
			Destroy ( this );
			return;
		}

		gameState = GameState.Initializing;

		// Keeps the device screen from dimming during play.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		itemShopManager = GetComponentInChildren < ItemShopManager >();
		connectivityManager = GetComponentInChildren < ConnectivityManager >();
		adManager = GetComponentInChildren < AdManager >();
		gameplayManager = GetComponentInChildren < GameplayManager >();

		if ( uiFSM == null )
		{
			Debug.LogError ( "Link UI FSM to Game Manager!" );
		}

		initialPlaylistMasterVolume = MasterAudio.PlaylistMasterVolume;
	}

	private void Start()
	{
		MasterAudio.TriggerPlaylistClip ( "MasterAudio Ambience Playlist", "Underwater" );
	}

	private void Update()
	{
		// The can-buy effect belongs to the menu, so it is stopped every frame in any other state;
		// CheckCanBuyItem restarts it on entering the menu.
		if ( ( gameState != GameState.InMenu ) && Ez.Singleton < EzDataManager >.Instance.CanBuyItemEffect.isPlaying )
		{
			Ez.Singleton < EzDataManager >.Instance.CanBuyItemEffect.Stop();
		}
	}
	/* #endregion */
	
	/* #region Saving data
	* -------------------------------------
	*/
	private void OnApplicationQuit()
	{
		// Saves are skipped while still Initializing, so nothing is written before loading has
		// moved the state on.
		if ( gameState != GameState.Initializing )
		{
			connectivityManager.SaveUserData();
		}
	}

	private void OnApplicationPause ( bool pauseStatus )
	{
		// Only the move into pause saves; resuming calls this with false.
		if ( pauseStatus && ( gameState != GameState.Initializing ) )
		{
			connectivityManager.SaveUserData();
		}
	}

	private void OnApplicationFocus ( bool focus )
	{
		// Only losing focus saves; regaining it passes true.
		if ( ( focus == false ) && ( gameState != GameState.Initializing ) )
		{
			connectivityManager.SaveUserData();
		}
	}
	/* #endregion */

	#region Setup

	public void DataFinishedLoading()
	{
		// The saved wisp id picks both the shop item and the colour, so WispColors needs an entry
		// for every id that can be saved.
		itemShopManager.SelectItem ( itemShopManager.GetItemName ( Ez.Singleton < EzDataManager >.Instance.selectedWispId ) );
		Ez.Singleton < EzDataManager >.Instance.SelectedWispColor = Ez.Singleton < EzDataManager >.Instance.WispColors [ Ez.Singleton < EzDataManager >.Instance.selectedWispId ];
		RefreshSelectedWispColor();

		gameState = GameState.InMenu;
		// Sets the UI state machine's initComplete bool, then submits the user's scores.
		uiFSM.FsmVariables.GetFsmBool ( "initComplete" ).Value = true;
		connectivityManager.SubmitUserScores();
	}
	#endregion

	/// <summary>
	/// Names are matched exactly against the constants and unknown names do nothing in the switch;
	/// any name containing BuyItem_ is then also handled as a shop purchase.
	/// </summary>
	public void OnGameEvent ( string gameEvent )
	{
		switch( gameEvent )
		{
			case GAME_EVENT_PAUSE_GAME:
			{
				gameState = GameState.Paused;
				break;
			}

			case GAME_EVENT_UNPAUSE_GAME:
			{
				gameState = GameState.InGame;
				break;
			}

			case GAME_EVENT_PLAY_IN_MENU_MUSIC:
			{
				SnapshotInMenu.TransitionTo ( SnapshotTransitionDuration );
				MasterAudio.TriggerPlaylistClip ( "MasterAudio GameMusic Playlist", "Gymnopedie" );
				break;
			}

			case GAME_EVENT_PLAY_IN_GAME_MUSIC:
			{
				SnapshotInGame.TransitionTo ( SnapshotTransitionDuration );
				MasterAudio.TriggerPlaylistClip ( "MasterAudio GameMusic Playlist", "BeautifulPiano" );
				break;
			}

			case GAME_EVENT_PLAY_END_GAME_MUSIC:
			{
				SnapshotEndGame.TransitionTo ( SnapshotTransitionDuration );
				break;
			}

			case GAME_EVENT_GAME_STATE_IN_MENU:
			{
				CheckCanBuyItem();
				gameState = GameState.InMenu;
				break;
			}

			case GAME_EVENT_CLEAR_GAME_AREA:
			{
				gameplayManager.ClearGameArea();
				break;
			}

			case GAME_EVENT_START_SPAWN_BACKGROUND_FISH:
			{
				backgroundFishSpawner.StartSpawn();
				break;
			}

			case GAME_EVENT_STOP_SPAWN_BACKGROUND_FISH:
			{
				backgroundFishSpawner.StopSpawn ( true );
				break;
			}

			case GAME_EVENT_PLAY_CLASSIC_MODE:
			{
				gameplayManager.gameMode = GameplayManager.GameModes.Classic;
				break;
			}

			case GAME_EVENT_PLAY_ARCADE_MODE:
			{
				gameplayManager.gameMode = GameplayManager.GameModes.Arcade;
				break;
			}

			case GAME_EVENT_RESET_GAME:
			{
				gameplayManager.ResetGame();
				gameState = GameState.InGame;
				break;
			}

			case GAME_EVENT_CONTINUE_GAME:
			{
				// Takes back one game and the current score, matching what
				// ShowInterstitialIfNeeded adds, but only while the count is above zero so it
				// never goes negative.
				if ( gamesPlayedAfterAd > 0 )
				{
					gamesPlayedAfterAd --;
					scoreObtainedAfterAd -= Ez.Singleton < EzDataManager >.Instance.currentScore;
				}

				gameplayManager.ContinueGame();
				break;
			}

			case GAME_EVENT_GET_LEADERBOARD_CLASSIC:
			{
				connectivityManager.GetLeaderboard ( "LeaderboardClassic" );
				break;
			}

			case GAME_EVENT_GET_LEADERBOARD_ARCADE:
			{
				connectivityManager.GetLeaderboard ( "LeaderboardArcade" );
				break;
			}

			case GAME_EVENT_SHOW_INTERSTITIAL:
			{
				ShowInterstitialIfNeeded();
				break;
			} 

			case GAME_EVENT_RATE_APP:
			{
				RateApp();
				break;
			}

			case GAME_EVENT_CHECK_LOGIN:
			{
				connectivityManager.CheckIfUserLoggedIn();
				break;
			}

			case GAME_EVENT_WAIT_FOR_REGISTRATION:
			{
				connectivityManager.RegisterNewUser();
				break;
			}

			case GAME_EVENT_WAIT_FOR_LOGIN:
			{
				connectivityManager.LoginWithEmail ( true );
				break;
			}

			case GAME_EVENT_WAIT_FOR_FACEBOOK_LOGIN:
			{
				connectivityManager.LoginWithFacebook();
				break;
			}

			case GAME_EVENT_WAIT_FOR_USERNAME_UPDATE:
			{
				connectivityManager.UpdateUserDisplayName();
				break;
			}

			case GAME_EVENT_WAIT_FOR_LOGOUT:
			{
				connectivityManager.Logout();
				break;
			}

			case GAME_EVENT_WAIT_FOR_PASSWORD_RECOVERY:
			{
				connectivityManager.PasswordRecovery();
				break;
			}

			case GAME_EVENT_SHOW_AD:
			{
				// Saves first so progress is kept whatever the ad does; a missing ad manager or an
				// ad that cannot show brings up a three-second notification instead.
				connectivityManager.SaveUserData();

				if ( ( adManager == null ) || ( !adManager.ShowRewardedVideoAd() ) )
				{
					UIManager.ShowNotification ( "MessageNotification", 3f, false, "Rewarded Ad Not Available", "Please try again later" );
				}
				break;
			}

			case GAME_EVENT_PRIVACY_POLICY:
			{
				ShowPrivacyPolicy();
				break;
			}

			default:
			{
				break;
			}
		}

		// Uses Contains, so BuyItem_ anywhere in the name counts; BuyItem_3 leaves 3 and selects
		// item 3, while a non-numeric remainder makes int.Parse throw.
		if ( gameEvent.Contains ( "BuyItem_" ) )
		{
			OnShopItemButton ( gameEvent.Replace ( "BuyItem_", string.Empty ) );
		}
	}

	#region Shop events
	/// <summary>
	/// Plays the effect if any item with status 0 costs no more than the currency total, stopping
	/// at the first such item; otherwise it stays stopped.
	/// </summary>
	private void CheckCanBuyItem ()
	{
		Ez.Singleton < EzDataManager >.Instance.CanBuyItemEffect.Stop();

		int [] itemStatusArray = itemShopManager.GetItemStatusArray();

		for ( int i = 0 ; i < itemStatusArray.Length ; i++ )
		{
			if ( ( itemStatusArray [ i ] == 0 ) && ( itemShopManager.GetItem ( itemShopManager.GetItemName ( i ) ).itemValue <= Ez.Singleton < EzDataManager >.Instance.currencyTotal ) )
			{
				Ez.Singleton < EzDataManager >.Instance.CanBuyItemEffect.Play ( true );
				break;
			}
		}
	}
	#endregion

	#region Drawer button events
	private void ShowPrivacyPolicy()
	{
		// Logs and returns rather than opening an empty address.
		if ( string.IsNullOrEmpty ( Ez.Singleton < EzDataManager >.Instance.PrivacyPolicyLink ) )
		{
			Debug.LogError ( "Privacy Policy has not been set in EzDataManager." );
			return;
		}
		Application.OpenURL ( Ez.Singleton < EzDataManager >.Instance.PrivacyPolicyLink );
	}

	private void RateApp()
	{
		// Opens a fixed store page address.
		Application.OpenURL ( "https://play.google.com/store/apps/details?id=com.example.wispdreamdive" );
	}
	#endregion

	#region Shop buttons
	private void OnShopItemButton ( string itemId )
	{
		int itemIdInt = int.Parse ( itemId );

		// Only a successful SelectItem stores the id, updates the colour, notifies listeners and
		// saves.
		if ( itemShopManager.SelectItem ( itemShopManager.GetItemName ( itemIdInt ) ) == true )
		{
			Ez.Singleton < EzDataManager >.Instance.selectedWispId = itemIdInt;
			Ez.Singleton < EzDataManager >.Instance.SelectedWispColor = Ez.Singleton < EzDataManager >.Instance.WispColors [ Ez.Singleton < EzDataManager >.Instance.selectedWispId ];
			RefreshSelectedWispColor();
			connectivityManager.SaveUserData();
		}
	}
	#endregion

	#region Gameplay events

	public void GameOver()
	{
		// Both outcomes are sent out through the UI manager as game events rather than handled
		// here.
		UIManager.SendGameEvent ( GAME_EVENT_LEVEL_END );
	}

	public void LevelCompleted()
	{
		UIManager.SendGameEvent ( GAME_EVENT_LEVEL_COMPLETED );
	}

	private void ShowInterstitialIfNeeded()
	{
		// Each ShowInterstitial event counts one game and adds the current score before checking
		// the thresholds.
		gamesPlayedAfterAd ++;
		scoreObtainedAfterAd += Ez.Singleton < EzDataManager >.Instance.currentScore;

		// Every condition must hold: with MinGamesBetweenAds 3 and MinScoreBetweenAds 100, runs
		// scoring 40, 30 and 50 reach 3 games and 120 points on the third call; if no ad shows,
		// the counters keep growing and the next call tries again.
		if ( ( gamesPlayedAfterAd >= Ez.Singleton < EzDataManager >.Instance.MinGamesBetweenAds ) 
			&& ( scoreObtainedAfterAd >= Ez.Singleton < EzDataManager >.Instance.MinScoreBetweenAds )
			&& ( adManager != null ) 
			&& adManager.ShowInterstitialAd() )
		{
			gamesPlayedAfterAd = 0;
			scoreObtainedAfterAd = 0;
		}
	}
	#endregion

	public void RefreshSelectedWispColor ()
	{
		// Only raises OnSelectWisp; callers set SelectedWispColor beforehand.
		OnSelectWisp.Invoke ();
	}
}
