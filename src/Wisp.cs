/*
 * Drives the wisp as it jumps between sockets. MoveToNextSocket slows enemy time, plays a sideways
 * punch, then moves the rigidbody to the socket's target position. While it moves, Update opens
 * the target shell near arrival and keeps the camera shockwave on the wisp. Touching an enemy
 * while moving ends the game and explodes the wisp; ResetWisp or ResetForContinueGame bring it
 * back. The transit flag, target socket and the two tweens are shared by these paths.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using DoozyUI;
using Ez.DataManager;

public class Wisp : MonoBehaviour
{
    public const float LAUNCH_DELAY = 0.8f;
    public const float LAUNCH_SPEED = 0.6f;

    public float speed = 2;
    public Ease ease = Ease.InOutElastic;
    public AnimationCurve curve = new AnimationCurve();

    [Space (10)]
    public EaseType easeType;
    [Space(10)]
    public UpdateType updateType = UpdateType.Fixed;
    [Space(20)]
    public GameObject wispBody;
    public ParticleSystem explode;
    public ParticleSystem implode;

    Rigidbody2D ownRigidbody;
    Vector3 startScale;
    Collider2D ownCollider;

    Tween punchPosition;
    Tween movementTween;
    /// <summary>
    /// True from the start of MoveToNextSocket until the move completes; Update and the trigger
    /// handling do nothing while it is false.
    /// </summary>
    bool inTranzit = false;

    /// <summary>
    /// Lets OnApproachSocket fire once per move; it is reset when the punch tween starts.
    /// </summary>
    bool targetShellOpened = false;
    Socket targetSocket;
    CameraFilterPack_Distortion_ShockWaveManual shockwave;

    Vector3 viewportPosition;
    PigeonCoopToolkit.Effects.Trails.TrailRenderer_Base[] trails;

    #region UNITY_EVENTS

    void Awake()
    {
        ownRigidbody = this.GetComponent<Rigidbody2D>();
        ownCollider = GetComponent<Collider2D>();
        startScale = transform.localScale;
        if (ownRigidbody == null)
        {
            Debug.LogError("The wisp must have a Rigidbody2D component");
        }
        trails = this.GetComponentsInChildren<PigeonCoopToolkit.Effects.Trails.TrailRenderer_Base>();
        // Looks up the shockwave filter on the main camera; a camera without it leaves the field
        // null, which UpdateShockwavePosition checks.
        shockwave = Camera.main.GetComponent<CameraFilterPack_Distortion_ShockWaveManual>();
    }

    void Update()
    {
        if (!inTranzit) return;
        if (targetSocket == null) return;
        
        // Within 1.2 world units of the socket's target position, the shell is opened once.
        if (Vector3.Distance(transform.position, targetSocket.targetPosition.transform.position) < 1.2f && !targetShellOpened)
        {
            targetShellOpened = true;
            targetSocket.OnApproachSocket(true);
        }

        UpdateShockwavePosition();
    }

    /// <summary>
    /// Viewport coordinates run from 0 to 1 across the screen, so a wisp at screen centre gives
    /// 0.5, 0.5.
    /// </summary>
    void UpdateShockwavePosition()
    {
        if (shockwave == null) return;
        viewportPosition = Camera.main.WorldToViewportPoint(this.transform.position);
        shockwave.PosX = viewportPosition.x;
        shockwave.PosY = viewportPosition.y;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!inTranzit) return;
        // A coin tag must match exactly, but any tag containing "Enemy" counts as an enemy.
        if (collision.tag.Equals("Coin"))
        {
            var shell = collision.gameObject.GetComponentInParent<Socket>();
            if (shell != null)
            {
                shell.PickupCoin();
            }
        }
        else if (collision.tag.Contains("Enemy"))
        {
            GameManager.Instance.gameplayManager.GameOver();
            Explode();
        }
    }

    void OnSpawned()
    {
        ResetWisp();
        ToggleTrails(true);
    }

    void ToggleTrails(bool state)
    {
        if(trails != null)
        {
            for (int i = 0; i < trails.Length; i++)
            {
                trails[i].ClearSystem(state);
            }
        }
    }

    #endregion

    #region GAMEPLAY_FLOW

    public void ResetForContinueGame()
    {
        ResetWisp();
        GameManager.Instance.gameplayManager.AllowWispMovement();
        implode.Play(true);
        MasterAudio.PlaySoundAndForget("WispRevive");
    }

    public void ResetWisp()
    {
        inTranzit = false;
        EzDataManager.Instance.timeIsSlowed = false;
        ownCollider.enabled = true;
        wispBody.SetActive(true);
        explode.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    /// <summary>
    /// Killing both tweens stops the move before its OnComplete runs, so the socket is not occupied
    /// and inTranzit stays true until ResetWisp.
    /// </summary>
    public void Explode()
    {
        ownCollider.enabled = false;
        punchPosition.Kill();
        movementTween.Kill();
        UIManager.SendGameEvent("ResumeNormalSpeed");
        ResumeEnemyTimescale();
        wispBody.SetActive(false);
        explode.Play(true);
        MasterAudio.PlaySoundAndForget("WispExplode");
    }

    /// <summary>
    /// Both time methods tween the shockwave value over 0.4 s and move the audio mixer to a
    /// matching snapshot over 0.4 s; the slowdown targets 1 and the resume targets -0.1.
    /// </summary>
    public void SlowDownEnemyTimescale()
    {
        EzDataManager.Instance.timeIsSlowed = true;
        DOTween.To(() => shockwave.Value, (float value) => { shockwave.Value = value; }, 1f, 0.4f).Play();
        GameManager.Instance.SnapshotInGameWispMoving.TransitionTo(0.4f);
        MasterAudio.PlaySoundAndForget("SlowDownTimescale");
    }

    public void ResumeEnemyTimescale()
    {
        EzDataManager.Instance.timeIsSlowed = false;
        DOTween.To(() => shockwave.Value, (float value) => { shockwave.Value = value; }, -0.1f, 0.4f).Play();
        GameManager.Instance.SnapshotInGame.TransitionTo(0.4f);
        MasterAudio.PlaySoundAndForget("ResumeTimescale");
    }

    public void MoveToNextSocket(Socket target)
    {
        if (target == null)
        {
            Debug.Log("Target socket is null!");
            return;
        }

        targetSocket = target;
        // The OnComplete restores startScale, so the wisp does not keep a punched size.
        transform.DOPunchScale(new Vector3(1.4f, 1.4f), 0.3f, 4, 0.2f).OnComplete(delegate 
        {
            transform.localScale = startScale;
        }).Play();
        SlowDownEnemyTimescale();
        UIManager.SendGameEvent("SlowDown");
        inTranzit = true;
        // The punch offsets the wisp 1.2 units toward the target's side, as given by GetDirection,
        // and 0.4 units up, over 1.4 s; the movement tween kills it when that tween starts after
        // 0.3 s.
        punchPosition = transform.DOPunchPosition(new Vector3(GetDirection(target.targetPosition.transform) * 1.2f, 0.4f), 1.4f, 0, 0, false).OnStart(delegate
        {
            targetShellOpened = false;
            MasterAudio.PlaySoundAndForget("WispJump");
        }).Play();
        // Speed-based, so speed is in units per second and a farther socket takes longer.
        // SetUpdate(true) runs the tween independent of Unity's time scale, so slowing time does
        // not slow the wisp.
        movementTween = ownRigidbody.DOMove(target.targetPosition.transform.position, speed)
                                    .SetDelay(0.3f)
                                    .SetUpdate(true)
                                    .SetSpeedBased()
                                    .OnStart(delegate 
                                    {
                                        punchPosition.Kill();
                                        MasterAudio.PlaySoundAndForget("WispDive");
                                    })
                                    .OnComplete(delegate
                                    {
                                        transform.DOPunchScale(new Vector3(0.4f, -0.8f, 0.0f), 0.4f, 16, 1.0f).OnComplete( delegate
                                        {
                                            transform.localScale = startScale;
                                        }).Play();
                                        targetSocket.OnOccupySocket(true);
                                        GameManager.Instance.gameplayManager.WispFinishedMovement();
                                        ResumeEnemyTimescale();
                                        UIManager.SendGameEvent("ResumeNormalSpeed");
                                        inTranzit = false;
                                    });

        // Other EaseType values leave the tween's default ease.
        switch (easeType)
        {
            case EaseType.Ease:
                movementTween.SetEase(ease);
                break;
            case EaseType.AnimationCurve:
                movementTween.SetEase(curve);
                break;
        }

        movementTween.Play();
    }

    /// <summary>
    /// Returns 1 when the target lies to the right of the wisp, otherwise -1, including when the x
    /// positions are equal.
    /// </summary>
    int GetDirection(Transform target)
    {
        return (transform.position.x < target.position.x ? 1 : -1);
    }

    #endregion
}
