/*
 * Spins a guard's Rigidbody2D endlessly with a DOTween rotation, and eases that spin between
 * normal and slowed speed. StartRotation must run first, because SlowDown and ResumeNormalSpeed
 * tween the timeScale of the rotation tween it creates.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Ez.DataManager;
using QuickEngine.Common;
using UnityEngine;

public class SocketGuard : MonoBehaviour
{
    [Space(20)]
    public EaseType easeType;

    #region Referneces
    private SpriteRenderer ownSpriteRenderer;
    private Rigidbody2D ownRigidbody;
    #endregion

    private Tween rotationTween, slowDownTween, resumeSpeedTween;

    [Header("Timescale Options")]
    public float slowTimeScale =0.2f;

    [Header("RotationOptions")]
    public float targetRotation = 360f;
    public float rotationSpeed = 2f;

    [Space(5)]
    public UpdateType updateType = UpdateType.Fixed;
    public bool speedBasedMovement = true;

    [Space(5)]
    public Ease ease = Ease.Linear;
    public AnimationCurve curve = new AnimationCurve();

    private void Awake()
    {
        ownRigidbody = GetComponent<Rigidbody2D>();
        if (ownRigidbody == null)
        {
            Debug.LogError("The SocketGuard must have a Rigidbody2D component");
        }

        ownSpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (ownSpriteRenderer == null)
        {
            Debug.LogError("The SocketGuard must have a SpriteRenderer component on a child");
        }

    }

    private void OnDespawned()
    {
        if (rotationTween != null)
        {
            rotationTween.Kill();
        }
    }

    public void StartRotation()
    {
        // SetSpeedBased turns rotationSpeed into degrees per second, and infinite Incremental
        // loops add another targetRotation each cycle. The tween ignores Unity's timeScale, so
        // slowing comes only from its own timeScale, which is set below from the shared slowed
        // flag.
        rotationTween = ownRigidbody.DORotate(targetRotation, rotationSpeed).SetUpdate(updateType, true).SetSpeedBased().SetLoops(-1, LoopType.Incremental);

        switch (easeType)
        {
            case EaseType.Ease:
                rotationTween.SetEase(ease);
                break;
            case EaseType.AnimationCurve:
                rotationTween.SetEase(curve);
                break;
            default:
                break;
        }

        rotationTween.timeScale = EzDataManager.Instance.timeIsSlowed ? slowTimeScale : 1f;
        rotationTween.Play();
    }

    /// <summary>
    /// Killing the opposite speed tween keeps two tweens from fighting over timeScale. The slowdown
    /// waits 0.2 s, then eases to slowTimeScale over 0.4 s.
    /// </summary>
    public void SlowDown()
    {
        if (resumeSpeedTween != null)
        {
            resumeSpeedTween.Kill();
        }

        slowDownTween = rotationTween.DOTimeScale(slowTimeScale, 0.4f).SetDelay(0.2f).Play();
    }

    public void ResumeNormalSpeed()
    {
        if(slowDownTween!=null)
        {
            slowDownTween.Kill();
        }

        resumeSpeedTween = rotationTween.DOTimeScale(1f, 0.4f).Play();
    }
}
