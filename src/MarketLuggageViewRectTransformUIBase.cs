/*
 * Each frame, tests whether the mouse is inside this object's RectTransform as seen by the UI
 * camera, and calls the overridable SetHovering only when that result changes. Subclasses
 * overriding Awake should call the base so rectTransform is set first.
 */
using UnityEngine;

public abstract class MarketLuggageViewRectTransformUIBase : MonoBehaviour
{
    [HideInInspector]
    public RectTransform rectTransform;
    public bool hovering;
    private Camera _uiCamera;

    public Camera uiCamera
    {
        get
        {
            if (_uiCamera == null)
            {
                // Found by object name on first use, then cached.
                uiCamera = GameObject.Find("UI Camera").GetComponent<Camera>();
            }
            return _uiCamera;
        }
        set => _uiCamera = value;
    }

    protected virtual void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    protected virtual void Update()
    {
        UpdateHovering();
    }

    public virtual void UpdateHovering()
    {
        bool containsPoint = RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, uiCamera);
        // This fires only on entering or leaving, not every frame.
        if (hovering != containsPoint)
        {
            SetHovering(containsPoint);
        }
    }

    protected virtual void SetHovering(bool _hovering)
    {
        hovering = _hovering;
    }
}
