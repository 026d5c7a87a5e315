/*
 * Plays a punch-scale tween on the score container together with a particle burst, and returns
 * both to rest whenever the component is enabled. Awake caches the container's starting scale,
 * which ResetScale and the tween's completion callback both restore.
 */
using UnityEngine;
using DG.Tweening;

public class AdvanceToNextSocketEffect : MonoBehaviour
{
    #region Public properties
    public Transform ScoreContainer;
    public ParticleSystem NextSocketEffect;

    [Header("Animation Settings")]
    public Vector3 punch = new Vector3(0.2f, 0.2f, 0);
    public float duration = 0.4f;
    public int vibrato = 8;
    public float elasticity = 0.5f;
    #endregion Public properties

    #region Private properties
    private Vector3 startScale;
    #endregion Private properties

    #region MonoBehaviour
    private void Awake ()
    {
        startScale = ScoreContainer.transform.localScale;
    }

    private void OnEnable ()
    {
        ResetAll();
    }
    #endregion MonoBehaviour

    #region Public methods
    public void ExecuteEffect ()
    {
        // DOPunchScale shakes around the current scale, and the completion callback snaps it back
        // to the scale cached in Awake, so the container ends exactly at rest.
        ScoreContainer.DOPunchScale(punch, duration, vibrato, elasticity).OnComplete(() =>
            {
                ResetScale();
            }).Play();

        NextSocketEffect.Play(true);
    }
    #region Reset methods
    public void ResetAll ()
    {
        ResetEffect();
        ResetScale();
    }

    public void ResetEffect ()
    {
        NextSocketEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }

    public void ResetScale ()
    {
        ScoreContainer.transform.localScale = startScale;
    }
    #endregion Reset methods
    #endregion Public methods
}
