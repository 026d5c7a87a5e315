/*
 * Drives the visuals and sound of one socket, with behaviour chosen per SocketType. Middle sockets
 * switch between four particle effects and bounce a floater sprite. Shell sockets rotate a lid and
 * may hold a collectible coin. Finish sockets play a delayed launch effect. The public handlers
 * OnMakeSocketAvailable, OnApproachSocket, OnOccupySocket and OnLeaveSocket are called from
 * outside, and each leaves the effects or lid angle in a new state. OnSpawned and OnDespawned
 * reset that state for reuse. Picking up the coin flies a UI pearl from the coin's screen spot to
 * a HUD icon, and only then reports the collection.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DoozyUI;
using DG.Tweening;
using Ez.DataManager;
using QuickEngine.Common;
using QuickEngine.Extensions;
using UnityEngine;
using UnityEngine.Events;

public class Socket : MonoBehaviour
{
    /// <summary>
    /// Shell lid angles are in degrees around Z: 45 when available, 75 when a wisp approaches, and
    /// back to ClosedShellRotation (0) on leave. Durations are in seconds.
    /// </summary>
    private float HalfOpenShellRotation = 45f;
    private float FullOpenShellRotation = 75f;
    private float ShellOpenDuration = 1f;
    private float ShellCloseDuration = 0.3f;

    public UnityEvent onSpawned = new UnityEvent();
    public UnityEvent onDispawned = new UnityEvent();

    [Space(20)]
    public SocketType type;

    [Header("Shell Socket")]
    public GameObject shellTop;
    public GameObject coin;
    public ParticleSystem pickupCoinEffect;

    [Header("Middle Socket")]
    public SpriteRenderer floater;
    public Sprite[] floaterSprites;
    public ParticleSystem availableEffect;
    public ParticleSystem onApproachEffect;
    public ParticleSystem occupiedEffect;
    public ParticleSystem leaveSocketEffect;

    [Header("Target Position")]
    public GameObject targetPosition;

    [Header("Dynamic Colors")]
    public List<ParticleSystem> colorParticleSystems;
    public List<SpriteRenderer> colorSpriteRenderers;

    public ParticleSystem launchWispEffect;

    /// <summary>
    /// Floater scale is captured in Awake so that spawning and the occupy punch can restore it
    /// exactly.
    /// </summary>
    private Vector3 floterStartScale;
    private float ClosedShellRotation = 0f;

    /// <summary>
    /// This scratch list is reused by UpdateParticleSystemColor. psMain holds the main module of
    /// the particle system currently being recoloured.
    /// </summary>
    private List<ParticleSystem> psList;
    private ParticleSystem.MainModule psMain;

    /// <summary>
    /// Reports missing inspector references per type but does not stop or disable the socket. For
    /// Middle it also records the floater scale and picks a first random sprite.
    /// </summary>
    void Awake()
    {
        switch (type)
        {
            case SocketType.Start:
                break;
            case SocketType.Middle:
                if (floater == null)
                {
                    Debug.LogError("Missing reference. The floater is null!");
                }

                if (availableEffect == null)
                {
                    Debug.LogError("Missing reference. The availableEffect is null!");
                }

                if (onApproachEffect == null)
                {
                    Debug.LogError("Missing reference. The onApproachEffect is null!");
                }

                if (occupiedEffect == null)
                {
                    Debug.LogError("Missing reference. The occupiedEffect is null!");
                }

                if (leaveSocketEffect == null)
                {
                    Debug.LogError("Missing reference. The leaveSocketEffect is null!");
                }

                floterStartScale = floater.transform.localScale;

                SetRandomFloaterSprite();

                break;
            case SocketType.Shell:
                if (shellTop == null)
                {
                    Debug.LogError("Missing reference. The shell top is null!");
                }

                if (coin == null)
                {
                    Debug.LogError("Missing reference. The coin is null!");
                }

                break;
            case SocketType.Finish:
                break;
            default:
                break;
        }

        if (targetPosition == null)
        {
            Debug.LogError("The " + type + " needs the reference to the wisp target position!");
        }
    }

    private void SetRandomFloaterSprite()
    {
        // Leaves the current sprite unchanged when there is nothing to choose from, for example an
        // empty floaterSprites array.
        if (floater == null || floaterSprites == null || floaterSprites.Length == 0)
        {
            return;
        }

        floater.sprite = floaterSprites.GetRandomElement();
    }

    /// <summary>
    /// Resets the socket for reuse: it fires the event, resets rotation and colours, then sets
    /// per-type effects. A recycled Middle or Finish socket therefore starts with its available
    /// effect playing.
    /// </summary>
    private void OnSpawned()
    {
        onSpawned.Invoke();

        transform.rotation = Quaternion.identity;

        UpdateColors();

        switch (type)
        {
            case SocketType.Start:
                break;
            case SocketType.Middle:
                floater.transform.localScale = floterStartScale;

                availableEffect.Play();
                onApproachEffect.Stop();
                occupiedEffect.Stop();
                leaveSocketEffect.Stop();

                SetRandomFloaterSprite();

                break;

            case SocketType.Shell:
                HideCoin();

                // For Shell, zero the socket and lid rotation, then replace the socket's rotation
                // with a 180° turn around Y when it sits right of world x = 0. A shell at x = 2.5
                // ends at (0, 180, 0); one at x = 0 stays unturned.
                transform.eulerAngles = new Vector3(0f, 0f, ClosedShellRotation);
                shellTop.transform.eulerAngles = new Vector3(shellTop.transform.eulerAngles.x, shellTop.transform.eulerAngles.y, ClosedShellRotation);
                if (transform.position.x > 0)
                {
                    transform.eulerAngles = new Vector3(0f, 180f, 0f);
                }
                break;

            case SocketType.Finish:
                availableEffect.Play();
                occupiedEffect.Stop();
                if (launchWispEffect != null)
                {
                    launchWispEffect.Stop();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Stops the looping effects and snaps the shell lid shut, so the next spawn does not start
    /// mid-animation.
    /// </summary>
    private void OnDespawned()
    {
        onDispawned.Invoke();

        switch (type)
        {
            case SocketType.Start:
                break;
            case SocketType.Middle:
                availableEffect.Stop();
                onApproachEffect.Stop();
                occupiedEffect.Stop();
                leaveSocketEffect.Stop();
                break;

            case SocketType.Shell:
                shellTop.transform.eulerAngles = new Vector3(shellTop.transform.eulerAngles.x, shellTop.transform.eulerAngles.y, ClosedShellRotation);
                break;

            case SocketType.Finish:
                if (launchWispEffect != null)
                {
                    launchWispEffect.Stop();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Marks the socket as a possible next target. For Shell, the lid eases to half open and
    /// SpawnCoin rerolls whether the coin shows.
    /// </summary>
    public void OnMakeSocketAvailable()
    {
        switch (type)
        {
            case SocketType.Start:
                break;
            case SocketType.Middle:
                availableEffect.Play();
                onApproachEffect.Stop();
                occupiedEffect.Stop();
                leaveSocketEffect.Stop();
                break;

            case SocketType.Shell:
                // SetUpdate(true) makes the lid tween ignore Time.timeScale, so it keeps its 1 s
                // duration while game time is slowed.
                shellTop.transform.DORotate(new Vector3(shellTop.transform.eulerAngles.x, shellTop.transform.eulerAngles.y, HalfOpenShellRotation), ShellOpenDuration)
                .SetUpdate(true).SetEase(Ease.OutExpo).Play(); ;

                SpawnCoin();

                break;

            case SocketType.Finish:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Passing playSound false changes the look without audio. For Shell, the lid opens to 75° from
    /// wherever it currently is.
    /// </summary>
    public void OnApproachSocket(bool playSound = true)
    {
        switch (type)
        {
            case SocketType.Start:
                break;
            case SocketType.Middle:
                availableEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                onApproachEffect.Play();
                occupiedEffect.Stop();
                leaveSocketEffect.Stop();

                if (playSound)
                {
                    MasterAudio.PlaySoundAndForget("OnApproachMiddleSocket");
                }
                break;

            case SocketType.Shell:
                shellTop.transform.DORotate(new Vector3(shellTop.transform.eulerAngles.x, shellTop.transform.eulerAngles.y, FullOpenShellRotation), ShellOpenDuration)
                                  .SetUpdate(true).SetEase(Ease.OutExpo).Play();
                break;

            case SocketType.Finish:
                availableEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                onApproachEffect.Play();
                occupiedEffect.Stop();

                if (playSound)
                {
                    MasterAudio.PlaySoundAndForget("PrepareLaunchWisp");
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Middle stops the available and approach effects and plays the occupied one. Finish starts
    /// the timed launch sequence in LaunchWisp.
    /// </summary>
    public void OnOccupySocket(bool playSound = true)
    {
        switch (type)
        {
            case SocketType.Start:
                break;
            case SocketType.Middle:
                availableEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                onApproachEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting); ;
                occupiedEffect.Play();
                leaveSocketEffect.Stop();

                if (playSound)
                {
                    MasterAudio.PlaySoundAndForget("OnOccupyMiddleSocket");
                }

                // The punch pushes X up and Y down by 0.05 over 0.2 s with vibrato 0. OnComplete
                // then restores floterStartScale, so repeated punches cannot leave the floater
                // drifted.
                floater.transform.DOPunchScale(new Vector3(0.05f, -0.05f, 0f), 0.2f, 0).OnComplete(() =>
                {
                    floater.transform.localScale = floterStartScale;
                }).Play();
                break;

            case SocketType.Shell:
                break;

            case SocketType.Finish:
                availableEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                occupiedEffect.Play();

                StartCoroutine(LaunchWisp());
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// For Shell, the lid closes to 0° after a 0.3 s delay with an InBack ease, which dips
    /// backwards before closing. The close sound plays at once, not after the delay.
    /// </summary>
    public void OnLeaveSocket()
    {
        switch (type)
        {
            case SocketType.Start:
                break;
            case SocketType.Middle:
                availableEffect.Stop();
                onApproachEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                occupiedEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                leaveSocketEffect.Play();
                break;
            case SocketType.Shell:
                shellTop.transform.DORotate(new Vector3(shellTop.transform.eulerAngles.x, shellTop.transform.eulerAngles.y, ClosedShellRotation), ShellCloseDuration)
                .SetDelay(0.3f).SetUpdate(true).SetEase(Ease.InBack).Play();

                MasterAudio.PlaySoundAndForget("ShellClose");
                break;

            case SocketType.Finish:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Waits Wisp.LAUNCH_DELAY seconds of real time, unaffected by Time.timeScale, then swaps the
    /// idle effects for the launch effect and sound. Each effect is null-checked here, unlike in
    /// the handlers.
    /// </summary>
    private System.Collections.IEnumerator LaunchWisp()
    {
        yield return new WaitForSecondsRealtime(Wisp.LAUNCH_DELAY);

        if (availableEffect != null)
        {
            availableEffect.Stop();
        }

        if (onApproachEffect != null)
        {
            onApproachEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        if (occupiedEffect != null)
        {
            occupiedEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        if (launchWispEffect != null)
        {
            launchWispEffect.Play();
        }

        MasterAudio.PlaySoundAndForget("LaunchWisp");
    }

    /// <summary>
    /// Hides the coin silently. PickupCoin below hides it too, but adds the effect, the sound and
    /// the pearl flight.
    /// </summary>
    public void HideCoin()
    {
        coin.SetActive(false);
        if (pickupCoinEffect != null)
        {
            pickupCoinEffect.Stop();
        }
    }

    public void PickupCoin()
    {
        coin.SetActive(false);
        if (pickupCoinEffect != null)
        {
            pickupCoinEffect.Play();
        }
        MasterAudio.PlaySoundAndForget("PickupCoin");
        StartCoroutine(ExecutePickupCoinEffects());
    }

    /// <summary>
    /// Moves the shared PickupPearl UI element from the coin's on-screen spot to the HUD pearl
    /// icon. When it arrives, it plays the HUD effects and reports the coin to the gameplay
    /// manager.
    /// </summary>
    private System.Collections.IEnumerator ExecutePickupCoinEffects()
    {
        EzDataManager.Instance.PickupPearl.gameObject.SetActive(false);
        // Resumes on a later frame, after the pearl has been deactivated and before it is
        // repositioned.
        yield return new WaitForSecondsRealtime(0f);
        var canvasRect = UIManager.GetMasterCanvas(true).RectTransform;

        // Viewport coordinates run from 0 to 1; scaling by the canvas size and subtracting half
        // gives an offset from the canvas centre. For example, viewport x 0.75 on a 1080-wide
        // canvas gives 810 - 540 = 270.
        Vector2 ViewportPosition = Camera.main.WorldToViewportPoint(coin.transform.position);
        Vector2 WorldObject_ScreenPosition = new Vector2(((ViewportPosition.x * canvasRect.sizeDelta.x) - (canvasRect.sizeDelta.x * 0.5f)), ((ViewportPosition.y * canvasRect.sizeDelta.y) - (canvasRect.sizeDelta.y * 0.5f)));

        EzDataManager.Instance.PickupPearl.anchoredPosition = WorldObject_ScreenPosition;
        EzDataManager.Instance.PickupPearl.gameObject.SetActive(true);

        Vector2 targetAnchoredPosition = SwitchToRectTransform(EzDataManager.Instance.UIPearl, EzDataManager.Instance.PickupPearl, Camera.main);

        // The target x is shifted right by half the pearl's width. This tween has no
        // SetUpdate(true), so unlike the lid tweens it follows Time.timeScale.
        EzDataManager.Instance.PickupPearl.DOAnchorPos(new Vector2(targetAnchoredPosition.x + (EzDataManager.Instance.PickupPearl.sizeDelta.x / 2), targetAnchoredPosition.y), 0.5f).SetEase(Ease.InOutSine)
            .OnStart(() =>
            {
                MasterAudio.PlaySoundAndForget("PickupPearlMovement");
            }).OnComplete(() =>
            {
                MasterAudio.PlaySoundAndForget("PickupPearlDing");

                EzDataManager.Instance.PickupPearl.gameObject.SetActive(false);
                EzDataManager.Instance.UIPearlEffect.Play();
                EzDataManager.Instance.UIPearlTextEffect.Play();
                Singleton<GameManager>.Instance.gameplayManager.CoinCollected();
            }).Play();
    }

    /// <summary>
    /// Returns the anchoredPosition that places to's pivot on the screen point of from's pivot,
    /// even when the two have different parents. Each pivot-derived offset is sizeDelta * pivot +
    /// rect min, which is zero unless the anchors stretch. For example, pivot 0.5, width 200 and
    /// sizeDelta 200 give 100 - 100 = 0. A null cam suits a Screen Space Overlay canvas.
    /// </summary>
    public static Vector2 SwitchToRectTransform(RectTransform from, RectTransform to, Camera cam = null)
    {
        Vector2 localPoint;
        Vector2 fromPivotDerivedOffset = new Vector2(from.sizeDelta.x * from.pivot.x + from.rect.xMin, from.sizeDelta.y * from.pivot.y + from.rect.yMin);
        Vector2 screenP = RectTransformUtility.WorldToScreenPoint(cam, from.position);
        screenP += fromPivotDerivedOffset;
        // localPoint is measured from to's pivot, so adding it to the current anchoredPosition
        // moves that pivot onto the screen point.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenP, cam, out localPoint);
        Vector2 pivotDerivedOffset = new Vector2(to.sizeDelta.x * to.pivot.x + to.rect.xMin, to.sizeDelta.y * to.pivot.y + to.rect.yMin);
        return to.anchoredPosition + localPoint - pivotDerivedOffset;
    }

    /// <summary>
    /// Random.value lies in [0, 1]. A pearlSpawnChance of 0.3 shows the coin about 30% of the time,
    /// and 1 or more always shows it.
    /// </summary>
    public void SpawnCoin()
    {
        coin.SetActive(Random.value <= EzDataManager.Instance.pearlSpawnChance);
        if (pickupCoinEffect != null)
        {
            pickupCoinEffect.Stop();
        }
    }

    /// <summary>
    /// Tints every listed particle system and sprite with the selected wisp's colour while keeping
    /// each target's own alpha. The guard needs an entry at selectedWispId: id 2 needs at least 3
    /// colours, or nothing changes.
    /// </summary>
    public void UpdateColors()
    {
        if (EzDataManager.Instance.WispColors == null || EzDataManager.Instance.WispColors.Count < EzDataManager.Instance.selectedWispId + 1)
        {
            return;
        }

        if (colorParticleSystems != null && colorParticleSystems.Count > 0)
        {
            for (int i = 0; i < colorParticleSystems.Count; i++)
            {
                if (colorParticleSystems[i] == null)
                {
                    continue;
                }
                UpdateParticleSystemColor(colorParticleSystems[i].gameObject, EzDataManager.Instance.WispColors[EzDataManager.Instance.selectedWispId]);
            }
        }

        if (colorSpriteRenderers != null && colorSpriteRenderers.Count > 0)
        {
            for (int i = 0; i < colorSpriteRenderers.Count; i++)
            {
                if (colorSpriteRenderers[i] == null)
                {
                    continue;
                }
                UpdateSpriteRendererColor(colorSpriteRenderers[i], EzDataManager.Instance.WispColors[EzDataManager.Instance.selectedWispId]);
            }
        }
    }

    /// <summary>
    /// Recolours the start colour of every particle system found on the target and its children.
    /// psList is cleared and refilled on each call.
    /// </summary>
    private void UpdateParticleSystemColor(GameObject target, Color targetColor)
    {
        if (target == null)
        {
            return;
        }
        if (psList == null)
        {
            psList = new List<ParticleSystem>();
        }
        psList.Clear();
        psList.AddRange(target.GetComponentsInChildren<ParticleSystem>());

        if (psList.Count > 0)
        {
            for (int i = 0; i < psList.Count; i++)
            {
                // MainModule is a struct that writes through to its particle system, so setting
                // startColor on this copy changes the system itself.
                psMain = psList[i].main;
                psMain.startColor = new Color(targetColor.r, targetColor.g, targetColor.b, psMain.startColor.color.a);
            }
        }
    }

    private void UpdateSpriteRendererColor(SpriteRenderer target, Color targetColor)
    {
        if (target == null)
        {
            return;
        }

        target.color = new Color(targetColor.r, targetColor.g, targetColor.b, target.color.a);
    }
}
