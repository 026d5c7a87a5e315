/*
 * Exercises the shop, the colour themes, the ads, store purchases and the save helpers against a
 * freshly started game. Shop cells are found by the name ShopItem_<index>_<wisp name>. A purchase
 * is checked in three places: the data object, the cell's visible state, and the values read back
 * from the save file through PPEHelper. Store outcomes come from static switches on StoreStandIn.
 * The tests restore these in finally blocks so that later tests see the failing default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// The name is built from the index and WispScene.WispNames at that index, so Cell(1) is the
    /// Amber cell.
    /// </summary>
    static ItemCellView Cell(int id) => Game.Find<ItemCellView>("ShopItem_" + id + "_" + WispScene.WispNames[id]);
    static ThemeManager Themes => QuickEngine.Common.Singleton<ThemeManager>.Instance;
    /// <summary>
    /// Keeps the colour's red, green and blue and swaps in the given alpha, matching setters that
    /// keep their own alpha.
    /// </summary>
    static Color Rgb(Color c, float a) => new Color(c.r, c.g, c.b, a);

    [Fact]
    public void ShopCellsBuySelectOrSendToTheCoinShop()
    {
        using var game = new Game();
        var names = Game.Find<EnhancedUI.EnhancedScroller.EnhancedScroller>("ShopScroller").GetComponentsInChildren<ItemCellView>().Select(c => c.name);
        // Cells appear in the scroller in wisp order.
        Assert.Equal(WispScene.WispNames.Select((n, i) => "ShopItem_" + i + "_" + n), names);
        Assert.Equal("Amber", Cell(1).ItemName.text);
        Assert.Equal("25", Cell(1).ItemValue.text);
        Assert.True(Cell(1).Locked.activeSelf);
        Assert.True(Cell(0).Unlocked.activeSelf);

        // Amber costs 25 and the player has 0 pearls: the click only sends the player to the coin
        // shop.
        var refused = game.Run("click ShopItem_1_Amber");
        Assert.Contains("event: CoinShop", refused);
        Assert.True(Cell(1).Locked.activeSelf);
        Assert.Equal(0, Game.Data.selectedWispId);

        ((ItemCellView)Game.Manager.itemShopManager.ItemCellViewPrefab).SendGameEvents.Add("ShopClick");
        Assert.Contains("event: WispSelected", game.Run("click ShopItem_0_Azure"));
        // 30 pearls less the 25 that Amber costs leaves 5.
        Game.Data.currencyTotal = 30;
        var bought = game.Run("click ShopItem_1_Amber");
        Assert.Equal(new[] { "event: BuyItem_1", "event: ItemBought", "event: ShopClick" }, bought.Split('\n').Where(l => l.StartsWith("event")));
        Assert.Equal(5, Game.Data.currencyTotal);
        Assert.True(Cell(1).Unlocked.activeSelf);
        Assert.True(Cell(1).SelectedBackground.activeSelf);
        Assert.Equal(1, Game.Data.selectedWispId);
        // The currency, the selection and the unlocked items are all written to the save file at
        // once.
        Assert.Equal(5, PPEHelper.ReadInt("currencytotal"));
        Assert.Equal(1, PPEHelper.ReadInt("selectedwispid"));
        // Azure, the first wisp, and the bought Amber are marked unlocked.
        Assert.Equal(new[] { 1, 1, 0, 0, 0, 0, 0, 0 }, PPEHelper.ReadIntArray("itemstatusarrray"));

        // Clicking an owned wisp only selects it, with no charge.
        Assert.Contains("event: WispSelected", game.Run("click ShopItem_0_Azure", "click ShopItem_1_Amber"));
        Assert.Equal(5, Game.Data.currencyTotal);
        // The next game spawns the selected wisp.
        game.Run("event PlayArcade", "event ResetGame", "wait 0.5");
        Assert.Equal("Wisp_1(Clone)", Game.Manager.gameplayManager.wisp.name);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SelectingAWispRecoloursTheColorSettersAndLaterSockets()
    {
        using var game = new Game();
        var text = Game.Data.CurrentScore.GetComponent<Text>();
        var image = Game.Data.PickupPearl.GetComponent<Image>();
        var glow = Game.Find<SpriteRenderer>("WispGlow");
        // Each target gets its own alpha, to show that selecting a wisp replaces only the colour
        // and keeps the alpha.
        text.color = new Color(1, 1, 1, 0.5f);
        image.color = new Color(1, 1, 1, 0.25f);
        glow.color = new Color(1, 1, 1, 0.75f);
        Game.Data.UIPearlEffect.startColor = new Color(1, 1, 1, 0.1f);

        Game.Data.currencyTotal = 50;
        // Buying Jade with 50 pearls also selects it.
        game.Run("click ShopItem_2_Jade");
        var jade = Game.Data.WispColors[2];
        Assert.Equal(jade, Game.Data.SelectedWispColor);
        Assert.Equal(Rgb(jade, 0.5f), text.color);
        Assert.Equal(Rgb(jade, 0.25f), image.color);
        Assert.Equal(Rgb(jade, 0.75f), glow.color);
        Assert.Equal(Rgb(jade, 0.1f), Game.Data.UIPearlEffect.startColor.color);

        // Objects built after the selection, such as a socket's floater and effect, take the Jade
        // colour.
        game.Run("event PlayArcade", "event ResetGame");
        Assert.Equal(jade, Game.Find<SpriteRenderer>("Floater").color);
        Assert.Equal(jade, Game.Find<ParticleSystem>("AvailableEffect").startColor.color);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CanBuyEffectPlaysOnlyInTheMenuWhileALockedWispIsAffordable()
    {
        using var game = new Game();
        var effect = Game.Data.CanBuyItemEffect;
        // The effect plays when a locked wisp is affordable: 25 pearls afford Amber, 24 do not.
        Game.Data.currencyTotal = 25;
        game.Run("event InMenu");
        Assert.True(effect.isPlaying);
        Game.Data.currencyTotal = 24;
        game.Run("event InMenu");
        Assert.False(effect.isPlaying);

        // Amber is bought and 49 remain: the unlocked Amber no longer counts, Jade costs 50.
        Game.Data.currencyTotal = 74;
        game.Run("click ShopItem_1_Amber", "event InMenu");
        Assert.Equal(49, Game.Data.currencyTotal);
        Assert.False(effect.isPlaying);

        Game.Data.currencyTotal = 50;
        game.Run("event InMenu");
        Assert.True(effect.isPlaying);
        // Starting a game stops the effect, even though 50 pearls still afford Jade.
        game.Run("event PlayArcade", "event ResetGame", "wait 0.1");
        Assert.False(effect.isPlaying);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InterstitialShowsAtTheThresholdsAndMutesAudioUntilItCloses()
    {
        using var game = new Game();
        // Both thresholds are lowered, so a score of 10 is enough for an ad.
        Game.Data.MinGamesBetweenAds = 1;
        Game.Data.MinScoreBetweenAds = 10;
        Game.Data.currentScore = 10;
        Assert.Contains("ad: interstitial opened", game.Run("event ShowInterstitial"));
        Assert.True(MasterAudio.MixerMuted);
        // The ad closes within 3 s and the audio mixer is unmuted.
        Assert.Contains("ad: interstitial closed", game.Run("wait 3"));
        Assert.False(MasterAudio.MixerMuted);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InterstitialCountsGamesAndScoreUntilAnAdReallyShows()
    {
        using var game = new Game();
        string Run(int score)
        {
            Game.Data.currentScore = score;
            return game.Run("event ShowInterstitial");
        }
        const string Opened = "ad: interstitial opened";

        // GameManager's example: 20, 30, 40 make 3 games but 90 points; 15 more makes 105.
        foreach (var score in new[] { 20, 30, 40 }) Assert.DoesNotContain(Opened, Run(score));
        Assert.Contains(Opened, Run(15));

        // While that ad is open none can show, so the counts keep growing past the thresholds.
        foreach (var score in new[] { 40, 40, 40 }) Assert.DoesNotContain(Opened, Run(score));
        // Once the ad has closed, the counts already past the thresholds let even a score-0 run
        // show the next ad.
        game.Run("wait 3");
        Assert.Contains(Opened, Run(0));
        game.Run("wait 3");

        // Reset after that ad; ContinueGame takes back the second run of 50.
        Assert.DoesNotContain(Opened, Run(50));
        Assert.DoesNotContain(Opened, Run(50));
        game.Run("event ContinueGame");
        Assert.DoesNotContain(Opened, Run(50));
        Assert.Contains(Opened, Run(0));
    }

    [Fact]
    public void RewardedVideoPaysAdValueAndSaves()
    {
        using var game = new Game();
        Game.Data.currencyTotal = 7;
        // The effect is shown while a rewarded ad is ready.
        Assert.True(Game.Data.AdAvailableEffect.activeSelf);
        Assert.Contains("ad: rewarded video opened", game.Run("event ShowRewardedVideoAd"));
        Assert.False(Game.Data.AdAvailableEffect.activeSelf);
        // The currency is saved before the ad opens.
        Assert.Equal(7, PPEHelper.ReadInt("currencytotal"));
        Assert.True(MasterAudio.MixerMuted);

        // A second request while the first ad is open is refused with a notification.
        Assert.Contains("notification: Rewarded Ad Not Available", game.Run("event ShowRewardedVideoAd"));
        game.Run("wait 3");
        // Closing the ad pays 10 pearls and saves them: 7 + 10 = 17.
        Assert.Equal(17, Game.Data.currencyTotal);
        Assert.Equal(17, PPEHelper.ReadInt("currencytotal"));
        Assert.True(Game.Data.AdAvailableEffect.activeSelf);
        Assert.False(MasterAudio.MixerMuted);

        // A manager made again after the old one is destroyed pays once.
        var old = Game.Manager.adManager;
        // Unity destroys the component at the end of the frame. The short wait lets that happen
        // and lets the new AdManager start.
        UnityEngine.Object.Destroy(old);
        var fresh = old.gameObject.AddComponent<AdManager>();
        game.Run("wait 0.1");
        Assert.True(fresh.ShowRewardedVideoAd());
        game.Run("wait 3");
        // The reward is paid once, 17 + 10 = 27, not once per manager.
        Assert.Equal(27, Game.Data.currencyTotal);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CoinPacksFailUnpaidAndPayTheirOwnValueWhenTheStorePays()
    {
        using var game = new Game();
        // By default the store fails with PurchasingUnavailable and pays nothing.
        var failed = game.Run("buy wisp_dream_dive_pack1");
        Assert.Contains("notification: Purchase failed!: PurchasingUnavailable", failed);
        Assert.Contains("event: Failure", failed);
        Assert.Equal(0, Game.Data.currencyTotal);

        string paid;
        // Pays is reset in finally so that later tests see the failing store.
        StoreStandIn.Pays = true;
        try
        {
            paid = game.Run(WispScene.CoinPacks.Select(p => "buy " + p).ToArray());
        }
        finally
        {
            StoreStandIn.Pays = false;
        }
        Assert.Equal(4, paid.Split('\n').Count(l => l == "event: Success"));
        // Each pack pays its own value, 2450 in total, and the sum is saved.
        Assert.Equal(100 + 250 + 600 + 1500, Game.Data.currencyTotal);
        Assert.Equal(2450, PPEHelper.ReadInt("currencytotal"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PurchaseFailureReasonsAndAnUnknownProduct()
    {
        using var game = new Game();
        try
        {
            StoreStandIn.FailureReason = PurchaseFailureReason.Unknown;
            // A failure with reason Unknown is still reported with the PurchasingUnavailable text.
            Assert.Contains("Purchase failed!: PurchasingUnavailable", game.Run("buy wisp_dream_dive_pack2"));
        }
        finally
        {
            StoreStandIn.FailureReason = PurchaseFailureReason.PurchasingUnavailable;
        }
        // A product id that matches no pack pays nothing and logs an error that names the id.
        Game.Manager.connectivityManager.ItemPurchasedSuccessfully(new Product("pack5"));
        Assert.Equal(0, Game.Data.currencyTotal);
        Assert.Contains(Engine.Errors, e => e.Contains("pack5"));
    }

    [Fact]
    public void ThemesRecolourTheirFollowersButNotThePinnedOne()
    {
        using var game = new Game();
        var backdrop = Game.Find<SpriteRenderer>("Backdrop");
        var trail = Game.Find<PigeonCoopToolkit.Effects.Trails.Trail>("Current").TrailData;
        var seabed = Game.Find<SpriteRenderer>("Seabed");
        var ocean = Themes.GetColor("Ocean", 2);
        Assert.Equal("Ocean", Themes.CurrentThemeName);
        // Followers take colour 2 of the Ocean palette, and the trail fades to that colour at
        // alpha 0.
        Assert.Equal(ocean, backdrop.color);
        Assert.Equal(ocean, Game.Find<Image>("MenuBackground").color);
        Assert.Equal(ocean, Game.Find<Text>("Title").color);
        Assert.Equal(ocean, Game.Find<ParticleSystem>("Bubbles").startColor.color);
        Assert.Equal(ocean, Game.Find<Light>("AmbientLight").color);
        Assert.Equal(Rgb(ocean, 0f), trail.SimpleColorOverLifeEnd);
        Assert.All(trail.ColorOverLife.colorKeys, k => Assert.Equal(ocean, k.color));
        // The seabed stays pinned to colour 5 of the Night palette whatever theme is current.
        Assert.Equal(Themes.GetColor("Night", 5), seabed.color);

        // Alpha 0.5 on the backdrop must survive theme changes. The seabed's manual colour must
        // survive them too.
        backdrop.color = Rgb(backdrop.color, 0.5f);
        seabed.color = new Color(0, 0, 0);
        Themes.SetTheme("Night");
        var night = Themes.GetColor("Night", 2);
        Assert.Equal(Rgb(night, 0.5f), backdrop.color);
        Assert.Equal(night, Game.Find<Light>("AmbientLight").color);
        Assert.Equal(new Color(0, 0, 0), seabed.color);

        // Theme index 0 is Ocean, and the backdrop keeps its 0.5 alpha.
        Themes.SetTheme(0);
        Assert.Equal(Rgb(ocean, 0.5f), backdrop.color);
        // Coral does not exist yet, so the current theme stays Ocean.
        Themes.SetTheme("Coral");
        Assert.Equal("Ocean", Themes.CurrentThemeName);
        Assert.Equal(Rgb(ocean, 0.5f), backdrop.color);

        // With overrideAlpha set, the palette's alpha replaces the renderer's, so the backdrop
        // equals night exactly.
        Game.Find<ThemeColorSetter>("ThemedScenery").overrideAlpha = true;
        Themes.SetTheme("Night");
        Assert.Equal(night, backdrop.color);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SelectItemDeselectsTheOthersAndRefusesWhatItCannotBuy()
    {
        using var game = new Game();
        var shop = Game.Manager.itemShopManager;
        Game.Data.currencyTotal = 60;
        // Buying Jade for 50 from 60 leaves 10 and makes it the only selected cell.
        Assert.True(shop.SelectItem("Jade"));
        Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0, 0 }, shop.GetItemStatusArray());
        Assert.Equal(10, Game.Data.currencyTotal);
        Assert.Equal(new[] { 2 }, Enumerable.Range(0, 8).Where(i => Cell(i).SelectedBackground.activeSelf));

        // Amber costs 25, more than the 10 pearls left: the buy is refused, Amber stays locked and
        // nothing is charged.
        Assert.False(shop.SelectItem("Amber"));
        Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0, 0 }, shop.GetItemStatusArray());
        Assert.Equal(10, Game.Data.currencyTotal);
        Assert.True(Cell(1).Locked.activeSelf);

        // Azure is owned, so selecting it is free and deselects Jade.
        Assert.True(shop.SelectItem("Azure"));
        Assert.Equal(new[] { 0 }, Enumerable.Range(0, 8).Where(i => Cell(i).SelectedBackground.activeSelf));
        Assert.Equal(10, Game.Data.currencyTotal);

        // Rose is refused with 10 pearls, and Azure stays selected.
        Assert.False(shop.SelectItem("Rose"));
        Assert.True(shop.GetItem("Azure").isSelected);
    }

    [Fact]
    public void ThemeManagerLooksUpAnnouncesAndRefusesDuplicates()
    {
        using var game = new Game();
        // An empty or unknown theme name, or an index past the end, gives magenta. Ocean has
        // colours 0 to 11.
        Assert.Equal(Color.magenta, Themes.GetColor("", 0));
        Assert.Equal(Color.magenta, Themes.GetColor("Coral", 0));
        Assert.Equal(Color.magenta, Themes.GetColor("Ocean", 12));
        Assert.NotEqual(Color.magenta, Themes.GetColor("Ocean", 11));

        var heard = new List<string>();
        Themes.OnThemeChange.AddListener(heard.Add);
        // Only real changes are announced: Night, then index 0 (Ocean). Index 2 is out of range
        // while only two themes exist, and -1 and the empty name are ignored.
        Themes.SetTheme("Night");
        Themes.SetTheme(0);
        Themes.SetTheme(2);
        Themes.SetTheme(-1);
        Themes.SetTheme("");
        Assert.Equal(new[] { "Night", "Ocean" }, heard);

        var palette = Themes.GetTheme("Ocean").Palette;
        // Adding a theme under an existing name is ignored, so the old palette and the count of 2
        // remain.
        Themes.AddTheme("Ocean", new List<Color> { new Color(0, 0, 0) });
        Assert.Equal(2, Themes.Themes.Count);
        Assert.Same(palette, Themes.GetTheme("Ocean").Palette);
        // Coral becomes index 2, so SetTheme(2) now announces it.
        Themes.AddTheme("Coral");
        Assert.Equal(3, Themes.Themes.Count);
        Themes.SetTheme(2);
        Assert.Equal("Coral", heard.Last());
    }

    [Fact]
    public void PPEHelperGivesTheDefaultForMissingOrTamperedKeys()
    {
        using var game = new Game();
        Assert.Equal(7, PPEHelper.ReadInt("nothing", 7));
        Assert.Equal("none", PPEHelper.ReadString("nothing", "none"));

        PlayerPrefsElite.SetInt("coins", 5);
        PlayerPrefsElite.SetString("name", "wisp");
        // Values written through PlayerPrefsElite read back as written.
        Assert.Equal(5, PPEHelper.ReadInt("coins", 7));
        Assert.Equal("wisp", PPEHelper.ReadString("name", "none"));
        // Overwriting the same keys through plain PlayerPrefs makes the helper return the given
        // defaults.
        PlayerPrefs.SetInt("coins", 5000);
        PlayerPrefs.SetString("name", "cheat");
        Assert.Equal(7, PPEHelper.ReadInt("coins", 7));
        Assert.Equal("none", PPEHelper.ReadString("name", "none"));

        var when = new DateTime(2021, 6, 5, 4, 3, 2, DateTimeKind.Local);
        var fallback = new DateTime(2000, 1, 1);
        // Dates are stored as the string of DateTime.ToBinary. They round-trip, and a missing key
        // gives the fallback.
        PlayerPrefsElite.SetString("when", when.ToBinary().ToString());
        Assert.Equal(when, PPEHelper.ReadDate("when", fallback));
        Assert.Equal(fallback, PPEHelper.ReadDate("never", fallback));
        // A plain PlayerPrefs write to the key makes ReadDate return the fallback.
        PlayerPrefs.SetString("when", DateTime.Now.ToBinary().ToString());
        Assert.Equal(fallback, PPEHelper.ReadDate("when", fallback));
    }
}
