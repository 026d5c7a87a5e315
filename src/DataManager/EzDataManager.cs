/*
 * Holds the game's shared values as public fields with default values and no methods of its own.
 * WispScene.Build adds it to a root object named EzDataManager and fills every field under Scene
 * references before the scene is activated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ez.DataManager
{
    /// <summary>
    /// The game's data: settings, the player's progress and the scene references the scripts share.
    /// </summary>
    public class EzDataManager : Singleton<EzDataManager>
    {
        [Header("Settings")]
        public string PlayFabGameID = "WISP";
        public string PrivacyPolicyLink = "https://www.example.com/privacy-policy";
        public int MinGamesBetweenAds = 3;
        public int MinScoreBetweenAds = 100;
        public int AdValue = 10;
        public int CoinPack1Value = 100;
        public int CoinPack2Value = 250;
        public int CoinPack3Value = 600;
        public int CoinPack4Value = 1500;
        public float pearlSpawnChance = 0.3f;
        /// <summary>
        /// Eight colors, as many as WispScene.WispNames has wisps.
        /// </summary>
        public List<Color> WispColors = new List<Color>
        {
            new Color(0.6f, 0.9f, 1f),
            new Color(1f, 0.85f, 0.4f),
            new Color(0.5f, 1f, 0.6f),
            new Color(1f, 0.5f, 0.7f),
            new Color(0.75f, 0.55f, 1f),
            new Color(1f, 0.6f, 0.3f),
            new Color(0.4f, 0.6f, 1f),
            new Color(1f, 1f, 1f)
        };

        [Header("Player data")]
        public string displayName = string.Empty;
        public bool highScoreSubmitted;
        public bool timeIsSlowed;
        public int currentLevel = 1;
        public int currencyTotal;
        public int currencyObtained;
        public int highScore;
        public int currentScore;
        public int selectedWispId;
        public Color SelectedWispColor = Color.white;

        [Header("Scene references")]
        public ParticleSystem CanBuyItemEffect;
        public ParticleSystem UIPearlEffect;
        public ParticleSystem UIPearlTextEffect;
        public RectTransform PickupPearl;
        public RectTransform UIPearl;
        public GameObject AdAvailableEffect;
        public GameObject CurrentLevel;
        public GameObject CurrentScore;
        public GameObject ContinueCostText;
        /// <summary>
        /// WispScene sets these five by looking up each field by name through reflection and giving
        /// it the object of the same name. Renaming one makes GetField return null, and Build then
        /// fails.
        /// </summary>
        public GameObject LoginEmail;
        public GameObject LoginPassword;
        public GameObject RegisterEmail;
        public GameObject RegisterPassword;
        public GameObject DisplayNameInputField;
        public GameObject RegisterLoginContainer;
        public GameObject UserDataContainer;
    }
}
