/*
 * Shows or hides the up and down arrow objects from the scroller's normalized position while the
 * target UI element is visible. It also jumps the scroller to a set data index each time that
 * element finishes its in-animations. The listener is added in OnEnable and removed with the same
 * method in OnDisable.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using DoozyUI;

public class ScrollerManager : MonoBehaviour
{
    public UIElement targetUIElement;

    [Space(10)] 
    public EnhancedScroller scroller;

    [Space(20)] 
    public GameObject topArrow;
    public GameObject bottomArrow;

    [Space(20)] 
    public int targetScrollIndex;

    [Header("Settings")] 
    public EnhancedScroller.TweenType scrollTweenType = EnhancedScroller.TweenType.easeInOutBack;
    public float scrollTweenTime = 0.5f;
    

    private void OnEnable()
    {
        targetUIElement.OnInAnimationsFinish.AddListener(ResetScrollerPositionToTargetScrollIndex);
    }

    private void OnDisable()
    {
        targetUIElement.OnInAnimationsFinish.RemoveListener(ResetScrollerPositionToTargetScrollIndex);
    }

    private void Update()
    {
        if(targetUIElement.isVisible == false)
            return;

        if (topArrow == null)
            return;

        if (bottomArrow == null)
            return;

        // Position 0.05 hides the top arrow and shows the bottom one, 0.95 does the reverse, and
        // anything from 0.1 to 0.9 shows both.
        if (scroller.NormalizedScrollPosition < 0.1f)
        {
            topArrow.SetActive(false);
            bottomArrow.SetActive(true);
        }
        else if (scroller.NormalizedScrollPosition > 0.9f)
        {
            topArrow.SetActive(true);
            bottomArrow.SetActive(false);
        }
        else
        {
            topArrow.SetActive(true);
            bottomArrow.SetActive(true);
        }
    }

    public void ResetScrollerPositionToTargetScrollIndex()
    {
        // Runs when the element's in-animations finish, and tweens the jump with the Settings
        // values.
        scroller.JumpToDataIndex(targetScrollIndex, tweenType:scrollTweenType, tweenTime:scrollTweenTime);
    }
}
