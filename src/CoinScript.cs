/*
 * Drives a pooled coin. On spawn it restores the sprite, optionally starts an endless pulsing
 * scale tween, plays the idle particles and clears the pickup ones; on despawn it kills the tween
 * and restores the same state. A player touching a visible coin hides the sprite, swaps to the
 * pickup effect and plays the optional sound.
 */
using UnityEngine;
using DG.Tweening;
using Ez.Pooly;
using DarkTonic.MasterAudio;

public class CoinScript : MonoBehaviour
{
    #region Public properties
    [Space(20)]
    public GameObject TargetSprite;
    public ParticleSystem NormalEffect;
    public ParticleSystem PickupEffect;

    [Header("Tween Options")]
    public bool tweenEnabled = true;
    public float tweenTargetScale = 1.1f;
    public float tweenMinDuration = 0.2f;
    public float tweenMaxDuration = 0.6f;
    public Ease tweenEaseType = Ease.InOutExpo;

    public int CoinValue = 1;
    public string PickupSound = string.Empty;
    #endregion Public properties

    #region Private properties
    private Vector3 TargetSpriteStartScale;
    #endregion Private properties
	
    #region MonoBehaviour
    void Awake()
    {
        // Cached once in Awake, so each reuse resets to the original size rather than to a
        // mid-tween value.
        TargetSpriteStartScale = TargetSprite.transform.localScale;
    }
    #endregion MonoBehaviour

    #region Pooly events
    private void OnSpawned ()
    {
        TargetSprite.transform.localScale = TargetSpriteStartScale;

        if (tweenEnabled)
        {
            // Each coin gets a random pulse duration between the min and max. The tween is tagged
            // with the sprite's instance ID so OnDespawned can kill it by that ID, and
            // SetLoops(-1) keeps it running until it is killed.
            TargetSprite.transform.DOScale(TargetSpriteStartScale * tweenTargetScale, Random.Range(tweenMinDuration, tweenMaxDuration))
                .SetEase(tweenEaseType)
                .SetLoops(-1, LoopType.Yoyo)
                .SetId(TargetSprite.GetInstanceID())
                .Play();
        }

        TargetSprite.SetActive(true);
        NormalEffect.Play(true);
        // StopEmittingAndClear removes pickup particles left over from the coin's previous use
        // instead of letting them play out.
        PickupEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    private void OnDespawned ()
    {
        if (tweenEnabled)
        {
            DOTween.Kill(TargetSprite.GetInstanceID());
        }

        TargetSprite.transform.localScale = TargetSpriteStartScale;
        TargetSprite.SetActive(true);
        NormalEffect.Play(true);
        PickupEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
    #endregion Pooly events

    #region Collision events
    void OnTriggerEnter2D (Collider2D collision)
    {
        // Only player can hit the coin
        if (collision.tag != "Player")
        {
            return;
        }

        // A hidden sprite means the coin was already picked up; spawn and despawn show it again.
        if (!TargetSprite.activeSelf)
        {
            return;
        }

        // The pickup only hides the sprite and swaps effects; the coin stays spawned.
        TargetSprite.SetActive(false);
        NormalEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        PickupEffect.Play(true);

        if (!string.IsNullOrEmpty(PickupSound))
        {
            MasterAudio.PlaySoundAndForget(PickupSound);
        }
    }
    #endregion Collision events
}
