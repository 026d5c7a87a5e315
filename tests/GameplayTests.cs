/*
 * Exercises gameplay end to end. Each test builds a fresh Game, drives it with text commands such
 * as tap, wait, event and spawn, and checks three things: the live scene, the shared data object
 * and the printed log. The static helpers query the scene. Sockets sorts sockets top to bottom,
 * Next picks the first one lying more than a unit below the wisp, and Clones counts active pooled
 * copies by name. Hop and Die wrap a tap so its outcome is fixed, either by despawning enemies
 * first or by planting a fish where the wisp will land. Tests run one at a time because they share
 * singletons such as GameManager.Instance.
 */
using System.Linq;
using Ez.Pooly;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameplayTests
{
    static GameplayManager Gameplay => Game.Manager.gameplayManager;
    static Wisp Wisp => Gameplay.wisp;
    static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();
    static string Text(string name) => Game.Find<Text>(name).text;
    /// <summary>
    /// Highest first, so Sockets[0] is the top of the chain and Last() is the deepest, newest
    /// socket.
    /// </summary>
    static Socket[] Sockets => All<Socket>().OrderByDescending(s => s.transform.position.y).ToArray();
    /// <summary>
    /// The 1-unit margin skips the socket the wisp sits on. First throws if no socket lies below.
    /// </summary>
    static Socket Next => Sockets.First(s => s.transform.position.y < Wisp.transform.position.y - 1f);
    /// <summary>
    /// Only objects active in the hierarchy count, matched by exact name plus Unity's (Clone)
    /// suffix for instantiated copies.
    /// </summary>
    static int Clones(params string[] names) => Engine.Objects().Count(g => g.activeInHierarchy && names.Any(n => g.name == n + "(Clone)"));

    /// <summary>
    /// One second of game time passes first, then any setup commands run before the mode is chosen.
    /// ResetGame after Play&lt;mode&gt; builds the level that the tests then inspect.
    /// </summary>
    static Game Start(string mode, params string[] before)
    {
        var game = new Game();
        game.Run("wait 1");
        game.Run(before);
        game.Run("event Play" + mode, "event ResetGame");
        return game;
    }

    static void ClearEnemies()
    {
        foreach (var e in All<Enemy>()) Pooly.Despawn(e.transform);
        // Guards are despawned through their parent, since the SocketGuard component sits on a
        // child of the pooled object whose name the tests match.
        foreach (var g in All<SocketGuard>()) Pooly.Despawn(g.transform.parent);
    }

    /// <summary>A hop the player cannot lose: the enemies are despawned first.</summary>
    static string Hop(Game game)
    {
        ClearEnemies();
        // Three seconds cover the whole hop: the first test sees the wisp docked after 0.8 s plus
        // 2.2 s.
        return game.Run("tap", "wait 3");
    }

    /// <summary>Spawns a fish and sets it swimming, as GameplayManager.SpawnFish does.</summary>
    static Enemy Fish(string name, Vector3 at)
    {
        var fish = Pooly.Spawn(name, at, Quaternion.identity).GetComponent<Enemy>();
        fish.StartMoving();
        return fish;
    }

    /// <summary>A hop into a fish waiting at the next socket.</summary>
    static string Die(Game game)
    {
        ClearEnemies();
        // The fish sits on the next socket's target point, which is exactly where the wisp docks,
        // so the hop ends in a collision.
        Fish("FishType1A", Next.targetPosition.transform.position);
        return game.Run("tap", "wait 2");
    }

    /// <summary>
    /// Passes when actual lies within plus or minus within of expected. The default 0.01 absorbs
    /// float rounding.
    /// </summary>
    static void Near(float expected, float actual, float within = 0.01f) => Assert.InRange(actual, expected - within, expected + within);
    static float Angle(Transform t) => t.eulerAngles.z;
    /// <summary>
    /// Mathf.Repeat maps the difference into 0 to 360, so a turn across zero still reads as
    /// positive: from 350 to 10 gives 20.
    /// </summary>
    static float Turned(float from, float to) => Mathf.Repeat(to - from, 360f);

    /// <summary>
    /// Setup commands that fill the registration fields and wait for registration. They are passed
    /// to Start before a Classic game whose leaderboard score is read later.
    /// </summary>
    static readonly string[] Register = { "type RegisterEmail me@example.com", "type RegisterPassword secret123", "event WaitForRegistration" };

    [Fact]
    public void ArcadeHopsDownAnEndlessChain()
    {
        using var game = new Game();
        // Set before the level is built so that ResetGame spawns Wisp_3.
        Game.Data.selectedWispId = 3;
        game.Run("wait 1", "event PlayArcade", "event ResetGame");

        Assert.Equal("Wisp_3(Clone)", Wisp.name);
        Assert.Equal(new Vector3(0, 4, 0), Wisp.transform.position);
        Assert.Equal(SocketType.Start, Sockets[0].type);
        Assert.All(Sockets.Skip(1), s => Assert.Contains(s.type, new[] { SocketType.Middle, SocketType.Shell }));
        // Five sockets 4 units apart, from the start socket at y 4 down to -12.
        Assert.Equal(new[] { 4f, 0f, -4f, -8f, -12f }, Sockets.Select(s => s.transform.position.y));
        Assert.Equal(("Arcade", "0"), (Text("CurrentLevel"), Text("CurrentScore")));
        // ArcadeGameplay rows 1-4: 1, 1, 2, 2 class-A fish, and a class-1 guard at the third socket only.
        Assert.Equal(6, All<Enemy>().Length);
        Assert.All(All<Enemy>(), e => Assert.EndsWith("A(Clone)", e.name));
        var guard = Assert.Single(All<SocketGuard>()).transform.parent;
        Assert.Matches("^SocketGuardType[1-5]A\\(Clone\\)$", guard.name);
        Assert.Equal(-8f, guard.position.y);

        var start = Sockets[0];
        var next = Next;
        ClearEnemies();
        // 0.8 s into the 3-second hop, the wisp is still in flight, with time slowed and the
        // shockwave filter strong. The remaining 2.2 s reach the docked state.
        var flight = game.Run("tap", "wait 0.8");
        Assert.True(Game.Data.timeIsSlowed);
        Assert.True(Camera.main.GetComponent<CameraFilterPack_Distortion_ShockWaveManual>().Value > 0.5f);
        var docked = game.Run("wait 2.2");
        // Only snapshot, event and wisp-sound lines are kept, so their order is checked without
        // other log lines getting in the way.
        Assert.Equal(new[] { "snapshot: InGameWispMoving", "event: SlowDown", "sound: WispJump", "sound: WispDive" },
            flight.Split('\n').Where(l => l.StartsWith("snapshot") || l.StartsWith("event") || l.Contains("sound: Wisp")));
        Assert.Contains("event: ResumeNormalSpeed", docked);
        Assert.Equal(next.targetPosition.transform.position, Wisp.transform.position);
        Assert.Equal((1, "1"), (Game.Data.currentScore, Text("CurrentScore")));
        Assert.Equal(-4f, Camera.main.transform.position.y);
        // Passing a socket disables it and adds one 4 units below the old last, at -16, so the
        // chain stays at five.
        Assert.False(start.gameObject.activeSelf);
        Assert.Equal(-16f, Sockets.Last().transform.position.y);

        // Seven hops in all: each one swaps a passed socket for a new one, so the count stays 5
        // and the last socket moves from -12 by 7 × 4 to -40.
        for (int i = 0; i < 6; i++) Hop(game);
        Assert.Equal(7, Game.Data.currentScore);
        Assert.Equal(5, Sockets.Length);
        Assert.Equal(-40f, Sockets.Last().transform.position.y);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ClassicLevelEndsAtTheFinishSocket()
    {
        using var game = Start("Classic", Register);
        Assert.Equal(("Level 1", "0 / 5"), (Text("CurrentLevel"), Text("CurrentScore")));
        Assert.NotEmpty(All<SocketGuard>());
        Assert.All(All<SocketGuard>(), g => Assert.Matches("^SocketGuardType[1-5]A\\(Clone\\)$", g.transform.parent.name));
        // No finish socket exists at the start; the first hop adds it at y -16.
        Assert.DoesNotContain(Sockets, s => s.type == SocketType.Finish);

        Hop(game);
        var finish = Sockets.Last();
        Assert.Equal((SocketType.Finish, -16f), (finish.type, finish.transform.position.y));
        // The level needs 5 points ("0 / 5"). One hop plus three more leave it incomplete, and the
        // fifth completes it.
        for (int i = 0; i < 3; i++) Hop(game);
        Assert.DoesNotContain("LevelCompleted", game.Output);
        var last = Hop(game);

        Assert.Contains("event: LevelCompleted", last);
        Assert.Equal("5 / 5", Text("CurrentScore"));
        Assert.Equal(-6f, Wisp.transform.position.y);
        Assert.True(finish.launchWispEffect.isPlaying);
        Assert.Equal(2, Game.Data.currentLevel);
        // The reached level is also written to the save file, not only held in data.
        Assert.Equal(2, PlayerPrefsElite.GetInt("currentlevel"));
        game.Run("event GetLeaderboardClassic");
        Assert.Equal("2", Text("ClassicPlayerScore"));
        // ResetGame builds level 2 with the score back at zero.
        game.Run("event ResetGame");
        Assert.Equal(("Level 2", "0 / 5"), (Text("CurrentLevel"), Text("CurrentScore")));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AFishTouchedInFlightEndsTheRun()
    {
        using var game = Start("Arcade");
        Hop(game);
        // A fish placed on the docked wisp does not end the run within a second. Only the later
        // hop into a fish does.
        Fish("FishType2A", Wisp.transform.position);
        Assert.DoesNotContain("LevelEnd", game.Run("wait 1"));

        var end = Die(game);
        Assert.Contains("event: LevelEnd", end);
        Assert.Contains("sound: WispExplode", end);
        Assert.False(Wisp.wispBody.activeSelf);
        Assert.True(Wisp.explode.isPlaying);
        Assert.False(Game.Data.timeIsSlowed);
        // The first continue costs 1 pearl.
        Assert.Equal("1", Text("ContinueCostText"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ContinueCostsPearlsAndRevivesTheWisp()
    {
        using var game = Start("Arcade");
        Die(game);
        // With no pearls, a continue sends the player to the coin shop and the wisp stays
        // exploded.
        Game.Data.currencyTotal = 0;
        var output = game.Run("event ContinueGame");
        Assert.Contains("event: CoinShop", output);
        Assert.DoesNotContain("Success", output);
        Assert.False(Wisp.wispBody.activeSelf);

        // With 5 pearls the continue costs 1, leaving 4, and the wisp is put back at the start
        // position y 4.
        Game.Data.currencyTotal = 5;
        output = game.Run("event ContinueGame");
        Assert.Contains("event: Success", output);
        Assert.Equal(4, Game.Data.currencyTotal);
        Assert.Equal(new Vector3(0, 4, 0), Wisp.transform.position);
        Assert.True(Wisp.wispBody.activeSelf);
        Assert.True(Wisp.implode.isPlaying);
        // The hop after the revive scores normally, taking the score from 0 to 1.
        Assert.Contains("event: SlowDown", Hop(game));
        Assert.Equal(1, Game.Data.currentScore);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void APearlInAShellIsPickedUpAndCounted()
    {
        using var game = new Game();
        // Set before the level is built, so every shell that is spawned holds a pearl.
        Game.Data.pearlSpawnChance = 1f;
        game.Run("wait 1", "event PlayArcade", "event ResetGame");
        // Hops until a shell is next, at most 20 times. Whether a socket is Middle or Shell
        // follows the seeded random sequence.
        for (int i = 0; i < 20 && Next.type != SocketType.Shell; i++) Hop(game);
        var shell = Next;
        game.Run("wait 1");
        Assert.True(shell.coin.activeSelf);
        // After a second the waiting shell's top has opened to about 45 degrees.
        Near(45f, Angle(shell.shellTop.transform));

        ClearEnemies();
        game.Run("tap");
        // Polls in 0.02 s steps until the coin is gone, capped at 200 steps, which is 4 s.
        for (int i = 0; i < 200 && shell.coin.activeSelf; i++) game.Run("wait 0.02");
        game.Run("wait 0.1");
        Assert.True(Game.Data.PickupPearl.gameObject.activeSelf);
        // The pickup pearl is on its way to the UI, and the currency is not counted until it
        // arrives, about a second later.
        Assert.Equal((0, 0), (Game.Data.currencyTotal, Game.Data.currencyObtained));
        game.Run("wait 1");
        Assert.False(Game.Data.PickupPearl.gameObject.activeSelf);
        // The flying pearl ends at the UI pearl's x plus half its own width.
        Near(Game.Data.UIPearl.anchoredPosition.x + Game.Data.PickupPearl.sizeDelta.x / 2, Game.Data.PickupPearl.anchoredPosition.x);
        Assert.Equal((1, 1), (Game.Data.currencyTotal, Game.Data.currencyObtained));
        Assert.True(Game.Data.UIPearlEffect.isPlaying);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PauseStopsTapsAndClearGameAreaEmptiesIt()
    {
        using var game = Start("Arcade");
        ClearEnemies();
        // While paused, a tap starts no hop: there is no SlowDown and no point.
        Assert.DoesNotContain("SlowDown", game.Run("event PauseGame", "tap", "wait 3"));
        Assert.Equal(0, Game.Data.currentScore);
        Assert.Contains("SlowDown", game.Run("event UnpauseGame", "tap", "wait 3"));
        Assert.Equal(1, Game.Data.currentScore);

        // The 3.1 s wait lets a background fish appear (see BackgroundFishSwimAcrossUntilStopped)
        // before ClearGameArea runs.
        game.Run("spawn Anchor 1 -2", "event StartSpawnBackgroundFish", "wait 3.1", "event ClearGameArea");
        Assert.Empty(All<Socket>());
        Assert.Empty(All<Wisp>());
        Assert.Empty(All<Enemy>());
        Assert.Equal(0, Clones("Anchor", "Warning", "BackgroundFish"));
        // The camera goes back to the origin at z -10.
        Assert.Equal(new Vector3(0, 0, -10), Camera.main.transform.position);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EnemiesSlowWhileTheWispFlies()
    {
        using var game = Start("Arcade");
        // Only the fish are despawned. The single guard stays so that its rotation can be
        // measured.
        foreach (var e in All<Enemy>()) Pooly.Despawn(e.transform);
        var guard = All<SocketGuard>().Single().transform;
        var big = Fish("FishType8A", new Vector3(4.75f, -2, 0)).transform;
        float x = big.position.x, angle = Angle(guard);
        game.Run("wait 0.25");
        // fast is the leftward distance covered in 0.25 s at normal speed, and fastTurn is the
        // degrees the guard turned in that time.
        float fast = x - big.position.x, fastTurn = Turned(angle, Angle(guard));

        // 0.65 s into the hop, time is slowed. A fish spawned now must also start slowed.
        game.Run("tap", "wait 0.65");
        var late = Fish("FishType9A", new Vector3(-4.75f, -2, 0)).transform;
        float lateX = late.position.x;
        x = big.position.x;
        angle = Angle(guard);
        game.Run("wait 0.25");
        // In slowed time, movement and turning run at 20% of normal. The turn gets a looser
        // tolerance of 0.2 degrees.
        Near(0.2f * fast, x - big.position.x);
        Near(0.2f * fastTurn, Turned(angle, Angle(guard)), 0.2f);
        // The late fish starts at -4.75 and swims right, so its gain in x is positive.
        Near(0.2f * fast, late.position.x - lateX);

        // Three seconds later the hop is over and normal speed is back.
        game.Run("wait 3");
        x = big.position.x;
        game.Run("wait 0.25");
        Near(fast, x - big.position.x);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void BigFishHandOverAndSmallFishTurn()
    {
        using var game = Start("Arcade");
        ClearEnemies();
        var big = Fish("FishType8A", new Vector3(4.75f, -2, 0));
        var small = Pooly.Spawn("FishType1A", new Vector3(2.5f, 1, 0), Quaternion.identity).GetComponent<Enemy>();
        small.loopMovement = true;
        small.StartMoving();
        var sprite = small.GetComponentInChildren<SpriteRenderer>().transform;
        // Nine seconds let the big fish cross to x -4.75 and be despawned, and let the looping
        // small fish reach its end and turn.
        game.Run("wait 9");
        Assert.False(big.gameObject.activeSelf);
        Near(-4.75f, big.transform.position.x);
        var next = All<Enemy>().Single(e => e != small);
        Assert.Matches("^FishType[89]A", next.name);
        // The next big fish, of type 8 or 9, enters near an edge, more than 3 units from the
        // centre.
        Assert.True(System.Math.Abs(next.transform.position.x) > 3f);
        Assert.True(small.gameObject.activeSelf);
        Assert.True(small.transform.position.x > -2.5f);
        // The small fish turned back: it is still active, right of -2.5, with its sprite flipped
        // to a scale of -1.
        Assert.Equal(-1f, sprite.localScale.x);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void BackgroundFishSwimAcrossUntilStopped()
    {
        using var game = new Game();
        game.Run("event StartSpawnBackgroundFish", "wait 3.1");
        var fish = All<BackgroundFish>().First().transform;
        float from = fish.position.x;
        // Polls in 0.1 s steps, up to 40 s, until the fish is despawned at the far side.
        for (int i = 0; i < 400 && fish.gameObject.activeSelf; i++) game.Run("wait 0.1");
        Assert.False(fish.gameObject.activeSelf);
        // It was spawned at a spawn point, x = -4 or 4, and swam to the mirrored x.
        Near(4f, from < 0 ? fish.position.x : -fish.position.x);

        game.Run("event StopSpawnBackgroundFish");
        Assert.Empty(All<BackgroundFish>());
        // Five more seconds show that the spawner stopped, not only that the fish were cleared.
        game.Run("wait 5");
        Assert.Empty(All<BackgroundFish>());
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AnAnchorWarnsThenFallsThenGoes()
    {
        using var game = new Game();
        game.Run("spawn Anchor 1 -2");
        var anchor = Game.Find<Anchor>("Anchor(Clone)").transform;
        var warning = (RectTransform)Game.Find<Image>("Warning(Clone)").transform;
        Assert.Equal("MasterCanvas", warning.parent.name);
        // The warning is a UI element on the canvas whose x follows the anchor's screen x.
        Near(Camera.main.WorldToScreenPoint(anchor.position).x, warning.anchoredPosition.x);

        // At 1.7 s the warning is still shown and the anchor has not moved. At 3.05 s the warning
        // is gone and the anchor is falling, and 2.5 s later the anchor is despawned.
        game.Run("wait 1.7");
        Assert.True(warning.gameObject.activeSelf);
        Assert.Equal(-2f, anchor.position.y);
        game.Run("wait 1.35");
        Assert.False(warning.gameObject.activeSelf);
        Assert.True(anchor.position.y < -2f);
        Assert.True(anchor.gameObject.activeSelf);
        game.Run("wait 2.5");
        Assert.False(anchor.gameObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EachFinishSocketLaysANewOceanFloor()
    {
        using var game = Start("Classic");
        // The first Classic hop spawns the finish socket, which lays a single ocean floor.
        Hop(game);
        var floor = All<OceanFloor>().Single();
        Assert.Contains(floor.floorSpriteRenderer.sprite, floor.oceanFloorSpriteReferences);
        string[] decor = { "Coral", "Kelp", "Rock" }, statues = { "Statue", "Column" };
        // Each floor places three decor pieces and one statue or column.
        Assert.Equal((3, 1), (Clones(decor), Clones(statues)));
        var placed = Engine.Objects().Where(g => g.activeInHierarchy && decor.Any(d => g.name == d + "(Clone)")).Select(g => g.transform.position).ToList();
        // The decor positions match every spawn point of one spawnData entry.
        Assert.Contains(floor.spawnData, d => d.decorSpawnPoint.All(p => placed.Contains(p.position)));

        // Calling SetupFloor again replaces the pieces rather than adding to them, so the counts
        // stay 3 and 1.
        floor.SetupFloor();
        Assert.Equal((3, 1), (Clones(decor), Clones(statues)));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AHopPunchesTheScoreAndPlaysTheNextSocketEffect()
    {
        using var game = Start("Arcade");
        var effect = Game.Find<AdvanceToNextSocketEffect>("AdvanceToNextSocketEffect");
        ClearEnemies();
        game.Run("tap");
        // Polls until the score changes, then one more step so the score punch is caught
        // mid-animation.
        for (int i = 0; i < 200 && Game.Data.currentScore == 0; i++) game.Run("wait 0.02");
        game.Run("wait 0.02");
        Assert.NotEqual(Vector3.one, effect.ScoreContainer.localScale);
        Assert.True(effect.NextSocketEffect.isPlaying);
        // The punch settles back to scale 1 within 0.5 s.
        game.Run("wait 0.5");
        Assert.Equal(Vector3.one, effect.ScoreContainer.localScale);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OnlyOneFinishIsSpawnedAndArcadeNeverHasOne()
    {
        using var game = Start("Classic");
        // The first call in Classic adds the finish socket. The next two add nothing, so the five
        // sockets become 5 + 1 = 6.
        Gameplay.SpawnNextSocketOnCleanup();
        Assert.Equal(SocketType.Finish, Sockets.Last().type);
        Gameplay.SpawnNextSocketOnCleanup();
        Gameplay.SpawnNextSocketOnCleanup();
        Assert.Equal(6, Sockets.Length);

        game.Run("event PlayArcade", "event ResetGame");
        // In Arcade every call adds a socket, so 5 + 10 = 15, and none of them is a finish.
        for (int i = 0; i < 10; i++) Gameplay.SpawnNextSocketOnCleanup();
        Assert.Equal(15, Sockets.Length);
        Assert.DoesNotContain(Sockets, s => s.type == SocketType.Finish);
    }

    [Fact]
    public void ContinueCostGrowsLikeFibonacciAndIsShownAtTheNextDeath()
    {
        using var game = Start("Arcade");
        Game.Data.currencyTotal = 11;
        // Four continues from 11 pearls cost 1, 2, 3 and 5, leaving 10, 8, 5 and 0.
        var left = Enumerable.Range(0, 4).Select(_ => { game.Run("event ContinueGame"); return Game.Data.currencyTotal; }).ToArray();
        Assert.Equal(new[] { 10, 8, 5, 0 }, left);
        Die(game);
        // The next cost, 8, is what the continue prompt shows at the following death.
        Assert.Equal("8", Text("ContinueCostText"));

        // ResetGame starts the cost sequence again at 1.
        game.Run("event ResetGame");
        Die(game);
        Assert.Equal("1", Text("ContinueCostText"));
    }

    [Fact]
    public void HighScoreIsStoredOnlyWhenBeatenInArcade()
    {
        using var game = Start("Arcade");
        (Game.Data.highScore, Game.Data.highScoreSubmitted) = (1, true);
        Hop(game);
        Die(game);
        // A score of 1 only equals the stored high score, so nothing changes.
        Assert.Equal((1, true), (Game.Data.highScore, Game.Data.highScoreSubmitted));

        game.Run("event ResetGame");
        Hop(game);
        Hop(game);
        Die(game);
        // A score of 2 beats it: the new value is stored, written to the save file and marked as
        // not submitted.
        Assert.Equal((2, false), (Game.Data.highScore, Game.Data.highScoreSubmitted));
        Assert.Equal(2, PlayerPrefsElite.GetInt("highscore"));

        game.Run("event PlayClassic", "event ResetGame");
        // A Classic score of 3 is not compared with the Arcade high score.
        for (int i = 0; i < 3; i++) Hop(game);
        Die(game);
        Assert.Equal(2, Game.Data.highScore);
    }

    [Fact]
    public void TapsDoNothingOutsideAGameOrAfterDeath()
    {
        using var game = Start("Arcade");
        // In the menu, a tap starts no hop.
        game.Run("event InMenu");
        ClearEnemies();
        Assert.DoesNotContain("SlowDown", game.Run("tap", "wait 3"));
        game.Run("event ResetGame");
        ClearEnemies();
        // A second tap 0.5 s into a flight is ignored, so there is one SlowDown and the score is
        // 1.
        var output = game.Run("tap", "wait 0.5", "tap", "wait 3");
        Assert.Single(output.Split('\n'), l => l == "event: SlowDown");
        Assert.Equal(1, Game.Data.currentScore);

        Die(game);
        // After death, a tap starts no hop.
        Assert.DoesNotContain("SlowDown", game.Run("tap", "wait 3"));
        Assert.Empty(Engine.Errors);
    }
}
