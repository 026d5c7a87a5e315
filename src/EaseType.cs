/// <summary>
/// Whether a tween eases with a DOTween Ease or with an AnimationCurve.
/// </summary>
public enum EaseType
{
    Ease,
    AnimationCurve
}
