/*
 * Drives a set of small gameplay and utility behaviours through the Game harness and checks what
 * they print, which effects play, and how their transforms and flags change. Each test builds a
 * Game and feeds it text commands such as "event", "wait", "key", "tap", "spawn" and "gui". Most
 * then compare the output lines and finish by asserting that Engine.Errors is empty. The helpers
 * split output into lines, step frames until a condition holds, and read a Socket's four effect
 * states in a fixed order. Objects come and go through Pooly, so several tests also check what
 * returns to rest after a despawn.
 */
using System;
using System.Linq;
using Ez.Pooly;
using SciFiArsenal;
using UnityEngine;
using Xunit;

public class SmallerScriptsTests
{
    /// <summary>
    /// Dropping empty entries lets a trailing newline or an empty output compare as zero lines, so
    /// Assert.Empty-style expectations and exact arrays both work.
    /// </summary>
    static string[] Lines(string output) => output.Split('\n', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>Runs frames one by one until the condition holds (at most 10 s).</summary>
    static void Until(Game game, Func<bool> done)
    {
        // The condition is checked before each 0.02 s step, so stepping stops as soon as it holds;
        // the final Assert fails the test if it never became true within the 600 steps.
        for (int i = 0; i < 600 && !done(); i++) game.Run("wait 0.02");
        Assert.True(done());
    }

    /// <summary>
    /// The order is available, approach, occupied, leave, so a four-element bool array with one
    /// true entry names the socket's current phase.
    /// </summary>
    static bool[] Effects(Socket s) =>
        new[] { s.availableEffect, s.onApproachEffect, s.occupiedEffect, s.leaveSocketEffect }.Select(e => e.isPlaying).ToArray();

    [Fact]
    public void MusicStartsUnderwaterAndEventsMoveToTheirSnapshots()
    {
        using var game = new Game();
        // Startup runs inside the constructor, so the ambience message is already in the
        // accumulated Output before any command is sent.
        Assert.Contains("music: MasterAudio Ambience Playlist: Underwater", game.Output);
        Assert.Equal(new[] { "event: PlayInMenu", "snapshot: InMenu", "music: MasterAudio GameMusic Playlist: Gymnopedie" }, Lines(game.Run("event PlayInMenu")));
        Assert.Equal(new[] { "event: PlayInGame", "snapshot: InGame", "music: MasterAudio GameMusic Playlist: BeautifulPiano" }, Lines(game.Run("event PlayInGame")));
        // The end-game event switches the snapshot but prints no music line, so only two lines are
        // expected.
        Assert.Equal(new[] { "event: PlayEndGame", "snapshot: EndGame" }, Lines(game.Run("event PlayEndGame")));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PrivacyPolicyAndRateAppOpenTheirPagesAndAnEmptyLinkOpensNothing()
    {
        using var game = new Game();
        Game.Data.PrivacyPolicyLink = "https://example.org/privacy";
        // The expected url is built from the same field that was just set, so the check follows
        // whatever link the test assigns.
        Assert.Equal(new[] { "event: PrivacyPolicy", "url: " + Game.Data.PrivacyPolicyLink }, Lines(game.Run("event PrivacyPolicy")));
        Assert.Equal(new[] { "event: RateApp", "url: https://play.google.com/store/apps/details?id=com.example.wispdreamdive" }, Lines(game.Run("event RateApp")));
        Assert.Empty(Engine.Errors);

        // With an empty link the event logs an error in place of a url line, and that error is the
        // single entry in Engine.Errors.
        Game.Data.PrivacyPolicyLink = string.Empty;
        Assert.Equal(new[] { "event: PrivacyPolicy", "error: Privacy Policy has not been set in EzDataManager." }, Lines(game.Run("event PrivacyPolicy")));
        Assert.Single(Engine.Errors);
    }

    [Fact]
    public void SpaceShowsTheHandThenGrowsTheClickAndHidesBoth()
    {
        using var game = new Game();
        var keys = Game.Find<KeyboardController>("KeyboardController");
        Transform hand = keys.HandGraphic.transform, click = keys.ClickGraphic.transform;
        // Both graphics start inactive until Space is pressed.
        Assert.False(hand.gameObject.activeSelf || click.gameObject.activeSelf);

        // At 0.05 s the hand is already growing while the click still sits at scale one; the click
        // grows by 0.15 s, and by 0.45 s both are hidden with their end scales of 1.1 and 1.3 left
        // in place.
        game.Run("key Space", "wait 0.05");
        Assert.True(hand.gameObject.activeSelf && click.gameObject.activeSelf);
        Assert.True(hand.localScale.x > 1f);
        Assert.Equal(Vector3.one, click.localScale);
        game.Run("wait 0.1");
        Assert.True(click.localScale.x > 1f);
        game.Run("wait 0.3");
        Assert.False(hand.gameObject.activeSelf || click.gameObject.activeSelf);
        Assert.Equal(Vector3.one * 1.1f, hand.localScale);
        Assert.Equal(Vector3.one * 1.3f, click.localScale);

        // A second press starts again from the rest size.
        game.Run("key Space");
        // This is checked with no wait, so the hand may only just have started growing again,
        // hence the 1.02 bound instead of an exact one.
        Assert.True(hand.localScale.x < 1.02f && click.localScale == Vector3.one);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WithoutTheClickGraphicSpaceShowsNothing()
    {
        using var game = new Game();
        var g = new GameObject("Keys");
        // The object stays inactive while the fields are set, so the component becomes active only
        // once they are set; ClickGraphic is left unset on purpose.
        g.SetActive(false);
        var keys = g.AddComponent<KeyboardController>();
        keys.showHandClickEffect = true;
        keys.HandGraphic = new GameObject("Hand");
        g.SetActive(true);

        game.Run("key Space", "wait 0.5");
        // Without a click graphic the controller switches its own showHandClickEffect off and
        // keeps the hand hidden, and it logs no error.
        Assert.False(keys.showHandClickEffect);
        Assert.False(keys.HandGraphic.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FpsLabelShowsTheSmoothedFrameTime()
    {
        using var game = new Game();
        // After the first frame the smoothed time holds a tenth of it.
        Assert.Contains($"FPS: {1.7:0.0} ms (600 fps)", GUI.Labels);
        game.Run("wait 5");
        Assert.Contains($"FPS: {16.7:0.0} ms (60 fps)", GUI.Labels);
    }

    [Fact]
    public void TestRunsHundredRoundsAndMedianPrintsTheirUntruncatedAverage()
    {
        using var game = new Game();
        // Median prints nothing before any run, and Test itself prints nothing.
        Assert.Equal(string.Empty, game.Run("gui Median"));
        Assert.Equal(string.Empty, game.Run("gui Test"));
        // One Test run adds 100 measurements, and Median prints their average without truncation.
        Assert.Equal(new[] { "med: 100.31 : 100 measurements" }, Lines(game.Run("gui Median")));
        game.Run("gui Test");
        // A second run adds to the earlier measurements instead of replacing them, so only the 200
        // count suffix is checked.
        Assert.EndsWith(" : 200 measurements", game.Run("gui Median").Trim());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SciFiFlashDimsTurnsAndIsDestroyedAfterItsLife()
    {
        using var game = new Game();
        game.Run("spawn SciFiFlash 1 2", "wait 0.25");
        var flash = Engine.Find("SciFiFlash(Clone)");
        Assert.Equal(1f, flash.GetComponent<Light>().intensity, 3);
        // After 0.25 s the light has dimmed to intensity 1 and the flash has turned to 22.5
        // degrees on z; by 0.55 s it is gone.
        Assert.Equal(22.5f, flash.transform.eulerAngles.z, 3);
        game.Run("wait 0.3");
        // Unity's overloaded equality reports a destroyed object as null, which is why == is used
        // here.
        Assert.True(flash == null);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AFlashKeptAfterItsLifeStaysAndOneWithoutALightOnlySaysSo()
    {
        using var game = new Game();
        var flash = Pooly.Spawn("SciFiFlash", Vector3.zero, Quaternion.identity);
        // Clearing killAfterLife keeps the flash alive past the lifetime that destroyed it in the
        // previous test.
        flash.GetComponent<SciFiLightFade>().killAfterLife = false;
        game.Run("wait 1");
        Assert.True(flash != null);

        // Without a light it only says so.
        new GameObject("Bare").AddComponent<SciFiLightFade>();
        // A fade with no Light only prints a message naming its object and adds nothing to
        // Engine.Errors.
        Assert.Contains("No light object found on Bare", game.Run("wait 0.1"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CoinPulsesIsPickedUpByThePlayerOnlyAndComesBackWhole()
    {
        using var game = new Game();
        // PlayArcade and ResetGame build the level with the player wisp and sockets before the
        // coin is spawned.
        game.Run("event PlayArcade", "event ResetGame", "spawn Coin 3 -20", "wait 0.1");
        var coin = Game.Find<CoinScript>("Coin(Clone)");
        var sprite = coin.TargetSprite.transform;
        // The idle pulse keeps the sprite scale above 1 and no higher than 1.1.
        Assert.True(sprite.localScale.x > 1f && sprite.localScale.x <= 1.1f);
        Assert.True(coin.NormalEffect.isPlaying && !coin.PickupEffect.isPlaying);

        // Overlapping a socket prints nothing and leaves the sprite shown, so only the player
        // triggers a pickup.
        coin.transform.position = Engine.Find("MiddleSocket(Clone)").transform.position;
        Assert.Equal(string.Empty, game.Run("wait 0.02"));
        Assert.True(coin.TargetSprite.activeSelf);

        coin.transform.position = Engine.Find("Wisp_0(Clone)").transform.position;
        Assert.Equal(new[] { "sound: PickupCoin" }, Lines(game.Run("wait 0.02")));
        Assert.False(coin.TargetSprite.activeSelf);
        Assert.True(!coin.NormalEffect.isPlaying && coin.PickupEffect.isPlaying);

        // After the despawn and 0.5 s, the coin is back at rest scale with its sprite shown and
        // only the normal effect playing.
        Pooly.Despawn(coin.transform);
        game.Run("wait 0.5");
        Assert.Equal(Vector3.one, sprite.localScale);
        Assert.True(coin.TargetSprite.activeSelf && coin.NormalEffect.isPlaying && !coin.PickupEffect.isPlaying);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MiddleSocketPlaysItsEffectsThroughAHopAndSquashesItsFloater()
    {
        using var game = new Game(5);
        game.Run("event PlayArcade", "event ResetGame");
        var socket = Game.Find<Socket>("MiddleSocket(Clone)");
        var floater = socket.floater.transform;
        // The floater shows one of the sprites listed in floaterSprites.
        Assert.Contains(socket.floater.sprite, socket.floaterSprites);
        Assert.Equal(new[] { true, false, false, false }, Effects(socket));

        game.Run("tap");
        // The tap makes the player hop, so the socket first shows its approach effect and then its
        // occupied effect.
        Until(game, () => socket.onApproachEffect.isPlaying);
        Assert.Equal(new[] { false, true, false, false }, Effects(socket));
        Until(game, () => socket.occupiedEffect.isPlaying);
        Assert.Equal(new[] { false, false, true, false }, Effects(socket));
        game.Run("wait 0.05");
        // Just after it is occupied, the floater is squashed wider and shorter; 1.5 s later it is
        // back at scale one.
        Assert.True(floater.localScale.x > 1f && floater.localScale.y < 1f);
        game.Run("wait 1.5");
        Assert.Equal(Vector3.one, floater.localScale);

        game.Run("tap");
        // The second tap makes the player leave, so only the leave effect plays.
        Assert.Equal(new[] { false, false, false, true }, Effects(socket));
        // ClearGameArea deactivates the socket and stops all four effects.
        game.Run("wait 3", "event ClearGameArea");
        Assert.False(socket.gameObject.activeSelf);
        Assert.Equal(new[] { false, false, false, false }, Effects(socket));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ShellOpensHalfThenFullyAndClosesAfterLeaveMirroredOnTheRight()
    {
        using var game = new Game(4);
        game.Run("event PlayArcade", "event ResetGame", "wait 1.1");
        var shell = Game.Find<Socket>("ShellSocket(Clone)");
        var top = shell.shellTop.transform;
        Assert.True(shell.transform.position.x > 0);
        // A shell at positive x is turned 180 degrees about y, and its top rests half open at 45
        // degrees on z.
        Assert.Equal(new Vector3(0, 180, 0), shell.transform.eulerAngles);
        Assert.Equal(new Vector3(0, 180, 45), top.eulerAngles);

        game.Run("tap");
        // The top first opens past 45 degrees and settles fully open at 75.
        Until(game, () => top.eulerAngles.z > 45.5f);
        game.Run("wait 2");
        Assert.Equal(new Vector3(0, 180, 75), top.eulerAngles);

        Assert.Contains("sound: ShellClose", game.Run("tap"));
        game.Run("wait 0.25");
        // The top holds at 75 for the first 0.25 s after leaving and is closed at 0 by 0.65 s.
        Assert.Equal(75f, top.eulerAngles.z, 3);
        game.Run("wait 0.4");
        Assert.Equal(new Vector3(0, 180, 0), top.eulerAngles);

        var left = Pooly.Spawn("ShellSocket", new Vector3(-2, -30, 0), Quaternion.identity);
        // A shell spawned at negative x keeps a zero rotation, so the mirroring applies only on
        // the right.
        Assert.Equal(Vector3.zero, left.eulerAngles);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FinishSocketLaunchesAfterItIsOccupiedAndStopsWhenDespawned()
    {
        using var game = new Game();
        var finish = Pooly.Spawn("FinishSocket", new Vector3(0, -4, 0), Quaternion.identity).GetComponent<Socket>();
        Assert.True(finish.availableEffect.isPlaying && !finish.occupiedEffect.isPlaying && !finish.launchWispEffect.isPlaying);

        // The socket is driven by calling its methods directly, with no level or player around it.
        finish.OnApproachSocket();
        Assert.True(!finish.availableEffect.isPlaying && finish.onApproachEffect.isPlaying);
        finish.OnOccupySocket();
        Assert.True(finish.occupiedEffect.isPlaying && !finish.launchWispEffect.isPlaying);
        // The launch comes between 0.7 and 0.9 s after the socket is occupied.
        Assert.DoesNotContain("LaunchWisp", game.Run("wait 0.7"));
        Assert.Contains("sound: LaunchWisp", game.Run("wait 0.2"));
        Assert.True(finish.launchWispEffect.isPlaying);
        Assert.Equal(new[] { false, false, false }, new[] { finish.availableEffect, finish.onApproachEffect, finish.occupiedEffect }.Select(e => e.isPlaying));
        // The prepare sound was printed during an earlier wait, so the accumulated Output is
        // searched.
        Assert.Contains("sound: PrepareLaunchWisp", game.Output);

        Pooly.Despawn(finish.transform);
        // The despawn stops the launch effect at once, with no wait.
        Assert.False(finish.launchWispEffect.isPlaying);
        Assert.Empty(Engine.Errors);
    }
}
