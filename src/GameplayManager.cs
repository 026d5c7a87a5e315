/*
 * Runs one round of a vertical hopping game. Sockets are spawned downward into a queue. A tap
 * moves the wisp from the front socket to the one behind it, and each arrival raises the score,
 * pans the camera and leads to more sockets. wispControllerDisabled blocks taps from the moment of
 * a tap until AllowWispMovement clears it. InitGameplay, reached through ResetGame, creates the
 * queue and wisp that Update reads. Fish and guards are pooled through Pooly, and their difficulty
 * comes from ArcadeGameplay.socketData, indexed by a node number derived from progress or level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using Ez.Pooly;
using Ez;
using Ez.DataManager;
using Facebook.Unity;
using QuickEngine.Extensions;
using QuickEngine.Common;
using DoozyUI;

public class GameplayManager : MonoBehaviour
{
    //------------ Public Members ------------
    [HideInInspector]
    public Wisp wisp;
    [HideInInspector]
    public GameModes gameMode;
    public AdvanceToNextSocketEffect advanceToNextSocketEffect;
    public enum GameModes
    {
        Arcade,
        Classic
    };

    //------------ Private Members ------------
    Queue<Socket> sockets;
    /// <summary>
    /// Number of counted sockets before the Finish. In Arcade it is int.MaxValue, so the Finish
    /// case is effectively unreachable there.
    /// </summary>
    int socketsInLevel;
    /// <summary>
    /// Counts Middle, Shell and Finish spawns but not the Start socket. It is set to 99999 after
    /// the Finish so that later spawn requests stop.
    /// </summary>
    int socketsSpawned;
    /// <summary>
    /// Holds +1 or -1 and flips after every spawn, so Middle and Shell sockets alternate sides.
    /// </summary>
    float nextSpawnSide;
    /// <summary>
    /// spawnHeight is the vertical gap between sockets. nextSpawnHeight drops by 4 per spawn, so
    /// sockets sit at y = 4, 0, -4 and so on.
    /// </summary>
    float spawnHeight = 4f, nextSpawnHeight = 4f;
    bool wispControllerDisabled;
    Vector3 initialCameraPosition;
    /// <summary>
    /// Distances below the socket above a gap that bound the fish lanes: the upper lane is 0.7–2
    /// below, the lower lane 2–3.3 below, all inside the 4-unit gap.
    /// </summary>
    float topSpawnLaneYOffset = 0.7f, midSpawnLaneYOffset = 2f, bottomSpawnLaneYOffset = 3.3f;
    Socket socketRef;
    Transform lastSpawnedSocketTransform;
    int guardSpawnCounter;
    /// <summary>
    /// Guard classes of the six socketData nodes that a Classic level can draw from.
    /// </summary>
    List<int> guardsListForLevel = new List<int>(6);
    Text CurrentLevelText;
    Text CurrentScoreText;

    /// <summary>
    /// Continue prices grow like a Fibonacci sequence: successive continues cost 1, 2, 3, 5, 8.
    /// </summary>
    int lastContinueCost = 1, continueCost = 1;

    //------------ Main Methods ------------
    void Start()
    {
        socketsInLevel = 1;
        gameMode = GameModes.Arcade;
        initialCameraPosition = Camera.main.transform.position;
    }
    void Update()
    {
        if (GameManager.gameState != GameState.InGame) return;
        if (wispControllerDisabled) return;

        // A tap leaves the front socket and sends the wisp to the second queued socket. Input
        // stays locked until the arrival handling re-enables it.
        if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began))
        {
            sockets.Peek().OnLeaveSocket();
            wisp.MoveToNextSocket(sockets.ElementAt(1));
            wispControllerDisabled = true;
        }
    }

    //------------ Public Gameplay Methods ------------

    #region | GAMEPLAY INITIALIZATION METHODS: |
    public void UpdateCurrentLevelText()
    {
        // Finds and caches the Text on first use. If no Text component exists, the update is
        // skipped.
        if (CurrentLevelText == null)
            CurrentLevelText = EzDataManager.Instance.CurrentLevel.GetComponent<Text>();

        if (CurrentLevelText == null) return;

        CurrentLevelText.text = (gameMode == GameModes.Classic) ? "Level " + EzDataManager.Instance.currentLevel : "Arcade";
    }

    public void UpdateCurrentScoreText()
    {
        if (CurrentScoreText == null)
            CurrentScoreText = EzDataManager.Instance.CurrentScore.GetComponent<Text>();

        if (CurrentScoreText == null) return;

        // Classic shows progress such as "3 / 5". With socketsInLevel at 4, the Start socket plus
        // four counted sockets and the Finish take socketsInLevel + 1 moves.
        CurrentScoreText.text = (EzDataManager.Instance.currentScore) + ((gameMode == GameModes.Classic) ? " / " + (socketsInLevel + 1) : string.Empty);
    }
    /// <summary>
    /// Fills six entries from nodes level..level+5, the same window SpawnAboveNextSocket draws from
    /// in Classic. Clamping the level to 95 keeps the highest index at 100, the same ceiling Arcade
    /// uses.
    /// </summary>
    void PrepareGuardListForLevel()
    {
        guardsListForLevel.Clear();
        int level = Mathf.Clamp(EzDataManager.Instance.currentLevel, 1, 95);

        for (int i = level; i <= level + 5; i++)
        {
            guardsListForLevel.Add(ArcadeGameplay.socketData[i].guardClass);
        }
    }

    void InitGameplay()
    {
        if (gameMode == GameModes.Arcade)
        {
            socketsInLevel = int.MaxValue;
        }
        else
        {
            socketsInLevel = 4;
            PrepareGuardListForLevel();
        }

        UpdateCurrentLevelText();
        UpdateCurrentScoreText();

        // Continue pricing restarts at 1 for every new game.
        lastContinueCost = continueCost = 1;

        sockets = new Queue<Socket>();
        nextSpawnHeight = spawnHeight;
        socketsSpawned = 0;
        wispControllerDisabled = false;
        guardSpawnCounter = 1;

        // The wisp prefab is chosen by name, with the selected id clamped so only Wisp_0 to Wisp_7
        // can be requested.
        wisp = Pooly.Spawn("Wisp_" + Mathf.Clamp(EzDataManager.Instance.selectedWispId, 0, 7), Vector3.zero, Quaternion.identity).GetComponent<Wisp>();

        SpawnSocket(SocketType.Start);
        // This runs after the Start spawn has flipped nextSpawnSide, overwriting it, so the first
        // side-placed socket lands on a random side.
        nextSpawnSide = RandomBool() ? 1f : -1f;
        for (int i = 0; i < 4; i++)
        {
            // Random.Range(1, 3) yields 1 or 2, cast to a SocketType. Each Middle or Shell result
            // raises socketsSpawned, which in Classic brings it to socketsInLevel.
            SpawnSocket((SocketType)Random.Range(1, 3));
        }
        // The wisp starts on the Start socket, and the next socket is opened as its first target.
        wisp.transform.position = sockets.Peek().targetPosition.transform.position;
        sockets.ElementAt(1).OnMakeSocketAvailable();
    }
    #endregion

    public void ResetGame()
    {
        EzDataManager.Instance.currentScore = 0;
        // Clearing runs first so that despawning all clones does not remove the sockets and wisp
        // InitGameplay is about to spawn.
        ClearGameArea();
        InitGameplay();
    }

    public void ContinueGame()
    {
        if (EzDataManager.Instance.currencyTotal >= continueCost)
        {
            EzDataManager.Instance.currencyTotal -= continueCost;
            // Worked example: starting from last 1 and cost 1, paying 1 makes the next price 2;
            // paying 2 makes it 3; paying 3 makes it 5.
            int NextContinueCost = lastContinueCost + continueCost; // Adding base cost of the current level and the cost from previous level
            lastContinueCost = continueCost;
            continueCost = NextContinueCost; // And updating the current continue cost

            GameManager.Instance.connectivityManager.SaveUserDataLocally();

            // The wisp is placed back on the queue front, the socket it last occupied.
            socketRef = sockets.Peek();
            wisp.transform.position = socketRef.targetPosition.transform.position;
            socketRef.OnApproachSocket(false);
            socketRef.OnOccupySocket(false);

            wisp.ResetForContinueGame();

            UIManager.SendGameEvent("Success");
        }
        else
        {
            UIManager.SendGameEvent("CoinShop");
        }
    }

    public void ClearGameArea()
    {
        // Returns every pooled clone to its pool and moves the camera back to the position Start
        // recorded.
        Pooly.DespawnAllClones();
        Camera.main.transform.position = initialCameraPosition;
    }

    public void SpawnNextSocketOnCleanup()
    {
        // Example in Classic: after four counted sockets socketsSpawned is 4, so the next call
        // takes the Finish branch. SpawnSocket raises the counter to 5, and it is then set to
        // 99999 so that neither branch matches again.
        if (socketsSpawned < socketsInLevel)
        {
            SpawnSocket((SocketType)UnityEngine.Random.Range(1, 3));
        }
        else if (socketsSpawned == socketsInLevel)
        {
            SpawnSocket(SocketType.Finish);
            socketsSpawned = 99999;
        }
    }

    void SpawnSocket(SocketType typeToSpawn)
    {
        // Requests after the Finish are ignored before anything is spawned or queued.
        if (socketsSpawned > socketsInLevel) return;

        // Any request made once the counted sockets are used up is turned into the Finish.
        if (socketsSpawned == socketsInLevel)
            typeToSpawn = SocketType.Finish;


        switch (typeToSpawn)
        {
            case SocketType.Start:
                socketRef = Pooly.Spawn("StartSocket", new Vector3(0, nextSpawnHeight, 0), Quaternion.identity).GetComponent<Socket>();
                break;
            case SocketType.Middle:
                // Fish are spawned before the new socket exists, while lastSpawnedSocketTransform
                // still points at the previous socket, so they fill the gap above the new one.
                SpawnAboveNextSocket();
                socketRef = Pooly.Spawn("MiddleSocket", new Vector3(nextSpawnSide * UnityEngine.Random.Range(1f, 2.3f), nextSpawnHeight, 0), Quaternion.identity).GetComponent<Socket>();
                // The guard lookup runs before socketsSpawned++, so its node index matches the one
                // SpawnAboveNextSocket just used.
                SpawnGuardIfNeeded(socketRef.transform.position);
                socketsSpawned++;
                break;
            case SocketType.Shell:
                SpawnAboveNextSocket();
                socketRef = Pooly.Spawn("ShellSocket", new Vector3(nextSpawnSide * UnityEngine.Random.Range(1f, 2.3f), nextSpawnHeight, 0), Quaternion.identity).GetComponent<Socket>();
                SpawnGuardIfNeeded(socketRef.transform.position);
                socketsSpawned++;
                break;
            case SocketType.Finish:
                SpawnAboveNextSocket();
                socketRef = Pooly.Spawn("FinishSocket", new Vector3(0, nextSpawnHeight, 0), Quaternion.identity).GetComponent<Socket>();
                socketsSpawned++;
                break;
        }

        // Every socket type flips the side, lowers the height, joins the back of the queue and
        // becomes the reference point for the next gap's fish.
        nextSpawnSide *= -1;
        nextSpawnHeight -= spawnHeight;
        sockets.Enqueue(socketRef);
        lastSpawnedSocketTransform = socketRef.transform;
    }


    #region | FISH & GUARD SPAWN METHODS: |
    bool RandomBool()
    {
        // The integer Range excludes 2, so this is a 50/50 choice between 0 and 1.
        return (Random.Range(0, 2) == 1) ? true : false;
    }

    char GetRandomSpawnClass(int maxClass)
    {
        // The upper bound is excluded. maxClass 4 yields A–D evenly, 2 yields A or B, and 1 always
        // yields A.
        int SpawnClass = Random.Range(0, maxClass);

        if (SpawnClass < 1)
            return 'A';
        else if (SpawnClass < 2)
            return 'B';
        else if (SpawnClass < 3)
            return 'C';

        return 'D';
    }

    /// <summary>
    /// Arcade uses node socketsSpawned + 1 up to 100, then a random node from 80–100. Classic picks
    /// a random node from level..level+5, with the level clamped to 1–95.
    /// </summary>
    void SpawnAboveNextSocket()
    {
        int node;

        if (gameMode == GameModes.Arcade)
        {
            if (socketsSpawned >= 100)
                node = UnityEngine.Random.Range(80, 101);
            else
                node = socketsSpawned + 1;
        }
        else
        {
            node = Mathf.Clamp(EzDataManager.Instance.currentLevel, 1, 95);
            node = UnityEngine.Random.Range(node, node + 6);
        }

        int loopers = 0;
        ArcadeGameplay.SocketData data = ArcadeGameplay.socketData[node];
        // Classes are processed hardest first, and the loopers count is shared across all four
        // calls. So the first fish of the highest non-empty class is the guaranteed looper, and no
        // gap gets more than three loopers.
        ProcessFishClass(4, data.countD, ref loopers);
        ProcessFishClass(3, data.countC, ref loopers);
        ProcessFishClass(2, data.countB, ref loopers);
        ProcessFishClass(1, data.countA, ref loopers);
    }

    /// <summary>
    /// Loopers are small fish and the others are big fish. The first fish of a gap is always a
    /// looper; each further fish becomes a looper on a coin flip until three exist, after which
    /// every remaining fish is big.
    /// </summary>
    void ProcessFishClass(int fishClass, int fishCount, ref int loopers)
    {
        if (fishCount > 0)
        {
            if (loopers == 0)
            {
                loopers++;
                fishCount--;
                SpawnFish(lastSpawnedSocketTransform.position.y, fishClass, RandomBool(), false);
            }
            for (int i = 0; i < fishCount; i++)
            {
                if (loopers > 2) // This class only supports, maximum 3 loopers, so ensures to swap for force spawn !
                    SpawnFish(lastSpawnedSocketTransform.position.y, fishClass, RandomBool(), true);
                else if (RandomBool())
                {
                    loopers++;
                    SpawnFish(lastSpawnedSocketTransform.position.y, fishClass, RandomBool(), false);
                }
                else
                {
                    SpawnFish(lastSpawnedSocketTransform.position.y, fishClass, RandomBool(), true);
                }
            }
        }
    }

    /// <summary>
    /// guardSpawnCounter spaces guards out. It is 0 right after a guard, so the next call skips and
    /// sets 1. At 1, a coin flip may skip again and set 2. Otherwise a guard is spawned, so no two
    /// consecutive sockets both get a guard.
    /// </summary>
    void SpawnGuardIfNeeded(Vector3 spawnPosition)
    {
        if (guardSpawnCounter == 0)
        {
            guardSpawnCounter = 1;
            return;
        }
        else if (guardSpawnCounter == 1 && RandomBool())
        {
            guardSpawnCounter = 2;
            return;
        }

        int node;

        if (gameMode == GameModes.Arcade)
        {
            if (socketsSpawned >= 100)
                node = UnityEngine.Random.Range(80, 101);
            else
                node = socketsSpawned + 1;

            ArcadeGameplay.SocketData data = ArcadeGameplay.socketData[node];

            // A node with guard class 0 gets no guard. The counter keeps rising, so the next
            // socket cannot skip by chance.
            if (data.guardClass == 0)
            {
                guardSpawnCounter++;
                return;
            }
            else
            {
                guardSpawnCounter = 0;
                // The prefab name joins a type number and a class letter, for example
                // SocketGuardType3B. Type 6 becomes possible from score 20, and the node's guard
                // class caps the letter.
                node = (EzDataManager.Instance.currentScore >= 20) ? UnityEngine.Random.Range(1, 7) : UnityEngine.Random.Range(1, 6);

                Transform spawnedGuard = Pooly.Spawn("SocketGuardType" + node + GetRandomSpawnClass(data.guardClass), spawnPosition, Quaternion.identity);

                if (spawnedGuard != null)
                {
                    SocketGuard[] _socketGuards = spawnedGuard.GetComponentsInChildren<SocketGuard>();

                    if (_socketGuards != null)
                    if (_socketGuards.Length > 0)
                    {
                        for (int i = 0; i < _socketGuards.Length; i++)
                        {
                            if (_socketGuards[i] == null) continue;
                            // Each SocketGuard under the spawned prefab starts rotating.
                            _socketGuards[i].StartRotation();
                        }
                    }
                }
            }
        }
        else if(gameMode == GameModes.Classic)
        {
            guardSpawnCounter = 0;
            node = (EzDataManager.Instance.currentLevel >= 15) ? UnityEngine.Random.Range(1, 7) : UnityEngine.Random.Range(1, 6);

            // Classic takes the class cap from a random entry of guardsListForLevel. Type 6
            // becomes possible from level 15.
            Transform spawnedGuard = Pooly.Spawn("SocketGuardType" + node + GetRandomSpawnClass(guardsListForLevel.GetRandomElement()), spawnPosition, Quaternion.identity);

            if (spawnedGuard != null)
            {
                SocketGuard[] _socketGuards = spawnedGuard.GetComponentsInChildren<SocketGuard>();

                if (_socketGuards != null)
                if (_socketGuards.Length > 0)
                {
                    for (int i = 0; i < _socketGuards.Length; i++)
                    {
                        if (_socketGuards[i] == null) continue;
                        _socketGuards[i].StartRotation();
                    }
                }
            }
        }
    }

    public void SpawnFish(float yPosOfAboveSocket, int maxSpawnClass, bool spawnTop, bool isBigFish)
    {
        float xPos;
        float yPos;
        string path = "FishType";

        if (isBigFish)
        {
            // Big fish start at either screen edge, x = ±4.75, anywhere in the full 0.7–3.3 band
            // below the socket above.
            xPos = (UnityEngine.Random.value < 0.5) ? -4.75f : 4.75f;
            yPos = Random.Range(yPosOfAboveSocket - bottomSpawnLaneYOffset, yPosOfAboveSocket - topSpawnLaneYOffset);
        }
        else
        {
            // Small fish start near the last socket's x, or at a random x when that socket is
            // centred at 0. The x is shifted by up to 1.5 and clamped to 2.1–3.75 on whichever
            // side of 0 it lands. Example: 1.4 + 0.3 = 1.7, clamped to 2.1.
            if (lastSpawnedSocketTransform.position.x != 0)
                xPos = lastSpawnedSocketTransform.position.x;
            else
                xPos = UnityEngine.Random.Range(-3.5f, 3.5f);

            xPos += UnityEngine.Random.Range(-1.5f, 1.5f);

            if (xPos < 0)
                xPos = UnityEngine.Mathf.Clamp(xPos, -3.75f, -2.1f);
            else
                xPos = UnityEngine.Mathf.Clamp(xPos, 2.1f, 3.75f);

            // spawnTop selects the upper lane; otherwise the fish goes in the lower lane.
            if (spawnTop)
                yPos = Random.Range(yPosOfAboveSocket - midSpawnLaneYOffset, yPosOfAboveSocket - topSpawnLaneYOffset);
            else
                yPos = Random.Range(yPosOfAboveSocket - bottomSpawnLaneYOffset, yPosOfAboveSocket - midSpawnLaneYOffset);

        }

        // Small fish use FishType1–7 and big fish FishType8–9, each followed by a class letter.
        if (isBigFish)
            path += Random.Range(8, 10);
        else
            path += Random.Range(1, 8);

        path += GetRandomSpawnClass(maxSpawnClass);

        Vector3 spawnPosition = new Vector3(xPos, yPos, 0);

        Enemy spawnedFish = Pooly.Spawn(path, spawnPosition, Quaternion.identity).GetComponent<Enemy>();

        // Big fish are handed their lane, the socket height and the class cap, and they do not
        // loop. Small fish loop.
        if (isBigFish)
        {
            spawnedFish.spawnNextFishTop = spawnTop;
            spawnedFish.positionYOfShellAbove = yPosOfAboveSocket;
            spawnedFish.maxSpawnClass = maxSpawnClass;
            spawnedFish.loopMovement = false;
        }
        else
        {
            spawnedFish.loopMovement = true;
        }
        spawnedFish.StartMoving();
    }
    #endregion

    /// <summary>
    /// Scores the move and drops the socket just left. If only the occupied socket remains, the
    /// level is completed; otherwise the next socket is opened as the target.
    /// </summary>
    public void WispFinishedMovement()
    {
        EzDataManager.Instance.currentScore++;
        UpdateCurrentScoreText();
        advanceToNextSocketEffect.ExecuteEffect();
        sockets.Dequeue();
        if (sockets.Count == 1)
        {
            LevelCompleted();
        }
        else
        {
            Socket s = sockets.ElementAt(1);
            if (s.type != SocketType.Finish)
                Camera.main.transform.DOMoveY(wisp.transform.position.y - spawnHeight, 1).SetEase(Ease.InOutCirc).OnComplete(AllowWispMovement).Play();
            else
                AllowWispMovement();
            s.OnMakeSocketAvailable();
        }
    }

    public void AllowWispMovement()
    {
        wispControllerDisabled = false;
    }

    public void CoinCollected()
    {
        EzDataManager.Instance.currencyTotal++;
        EzDataManager.Instance.currencyObtained++;
    }

    /// <summary>
    /// Input stays locked. Classic advances the level and submits scores before saving, and then
    /// the wisp is launched.
    /// </summary>
    public void LevelCompleted()
    {
        wispControllerDisabled = true;
        if (gameMode == GameModes.Classic)
        {
            EzDataManager.Instance.currentLevel++;
            EzDataManager.Instance.highScoreSubmitted = false;
            GameManager.Instance.connectivityManager.SubmitUserScores();
        }

        GameManager.Instance.connectivityManager.SaveUserDataLocally();

        GameManager.Instance.LevelCompleted();

        LaunchWisp();
    }

    void LaunchWisp()
    {
        // SetRelative makes this a rise of 10 units from the wisp's current height, starting after
        // Wisp.LAUNCH_DELAY.
        wisp.transform.DOMoveY(10, Wisp.LAUNCH_SPEED).SetDelay(Wisp.LAUNCH_DELAY).SetRelative(true).SetEase(Ease.InCirc).Play();
    }

    /// <summary>
    /// Input stays locked. Only Arcade checks the high score here, submitting it when it is beaten.
    /// The current continue price is written to the UI before GameManager is notified.
    /// </summary>
    public void GameOver()
    {
        wispControllerDisabled = true;
        if (gameMode == GameModes.Arcade)
        {
            if (EzDataManager.Instance.highScore < EzDataManager.Instance.currentScore)
            {
                EzDataManager.Instance.highScore = EzDataManager.Instance.currentScore;
                EzDataManager.Instance.highScoreSubmitted = false;
                GameManager.Instance.connectivityManager.SubmitUserScores();
            }
        }

        GameManager.Instance.connectivityManager.SaveUserDataLocally();
        EzDataManager.Instance.ContinueCostText.GetComponent<Text>().text = continueCost.ToString();
        GameManager.Instance.GameOver();
    }
}
