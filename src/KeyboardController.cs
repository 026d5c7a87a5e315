/*
 * Plays a short hand-and-click animation whenever the direction change key is pressed. Awake
 * stores each graphic's starting scale and hides it. If either graphic is missing, the effect is
 * turned off, so Update never starts ExecuteClick on a null object.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using DG.Tweening;
public class KeyboardController : MonoBehaviour
{
    [Space(20)]
    public bool showHandClickEffect;
    public GameObject HandGraphic;
    Vector3 startScaleHandGraphic;
    public GameObject ClickGraphic;
    Vector3 startScaleClickGraphic;
    /// <summary>
    /// Defaults to the space bar and can be changed per instance in the inspector.
    /// </summary>
    public KeyCode directionChangeKey = KeyCode.Space;

    #region UNITY_EVENTS
    void Awake()
    {
        InitHandGraphic();
        InitClickGraphic();
    }

    void InitHandGraphic()
    {
        if (HandGraphic == null)
        {
            showHandClickEffect = false;
            return;
        }
        startScaleHandGraphic = HandGraphic.transform.localScale;
        HandGraphic.SetActive(false);
    }

    void InitClickGraphic()
    {
        if (ClickGraphic == null)
        {
            showHandClickEffect = false;
            return;
        }
        startScaleClickGraphic = ClickGraphic.transform.localScale;
        ClickGraphic.SetActive(false);
    }

    /// <summary>
    /// Both graphics are reset to their stored scale first, so a repeated press starts from the
    /// base size rather than a mid-tween size. The hand grows to 110% over 0.2 s and then hides.
    /// The click graphic waits 0.1 s, grows to 130% over 0.2 s with overshoot and then hides, so
    /// the whole effect lasts 0.3 s.
    /// </summary>
    void ExecuteClick()
    {
        HandGraphic.transform.localScale = startScaleHandGraphic;
        HandGraphic.SetActive(true);
        HandGraphic.transform.DOScale(startScaleHandGraphic * 1.1f, 0.2f).SetEase(Ease.OutExpo)
                                                                                            .OnComplete(delegate
                                                                                            {
                                                                                                HandGraphic.SetActive(false);
                                                                                            })
                                                                                            .Play();
        ClickGraphic.transform.localScale = startScaleClickGraphic;
        ClickGraphic.SetActive(true);
        ClickGraphic.transform.DOScale(startScaleClickGraphic * 1.3f, 0.2f).SetDelay(0.1f)
                                                                                            .SetEase(Ease.OutBack)
                                                                                            .OnComplete(delegate
                                                                                             {
                                                                                                 ClickGraphic.SetActive(false);
                                                                                             })
                                                                                            .Play();
    }

    void Update()
    {
        if (Input.GetKeyDown(directionChangeKey))
        {
            // Turned off in Awake when a graphic is missing, or from the inspector.
            if (!showHandClickEffect) return;
            ExecuteClick();
        }
    }
    #endregion
}
