/*
 * Moves and resizes its RectTransform back and forth with an AnimatableRect. Each direction
 * animates over a duration of 1 and passes the other method as a callback to Animate, so the two
 * alternate: 100 units right at 200 by 100, then back again at 50 by 50.
 */
using UnityEngine;

public class TestAnimatable : MonoBehaviour
{
    private RectTransform rectTransform { get { return transform as RectTransform; } }
    private AnimatableRect _animatable;

    // Use this for initialization
    void Start()
    {
        _animatable = GetComponent<AnimatableRect>();
        AnimateForwards();
    }

    private void AnimateForwards()
    {
        
        _animatable.Animate(1, delegate()
        {
            rectTransform.position += new Vector3(100, 0, 0);
            rectTransform.sizeDelta = new Vector2(200, 100);
        }, AnimateBackwards);
    }


    private void AnimateBackwards()
    {
        _animatable.Animate(1, delegate()
        {
            rectTransform.position -= new Vector3(100, 0, 0);
            rectTransform.sizeDelta = new Vector2(50, 50);
        }, AnimateForwards);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
