/*
 * Colours a child sprite from a colour tween that moves toward the hovered or normal colour,
 * following the hover state of the assigned city.
 */
using UnityEngine;

using GameViews.Globe;

public class CursorRing : MonoBehaviour
{
	public float tweenTime = 0.1f;
	public Color normalColor;
	public Color hoveredColor;
	
	ColorTween colorTween;
	
	IMutableCity city;
	SpriteRenderer spriteRenderer;
	
	public void SetCity(IMutableCity city)
	{
		this.city = city;
	}

	void Awake()
	{
		// The tween starts at normalColor and is created in Awake, so Update must not run before
		// Awake.
		spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		colorTween = new ColorTween(normalColor);
	}
	
	void Update()
	{
		{
			spriteRenderer.color = colorTween.Loop();

			// A new tween starts only when the target changes, so a running tween is not restarted
			// every frame. SetCity must be called before the first Update.
			if(city.isHovered && colorTween.targetValue != hoveredColor)
				colorTween.Tween(hoveredColor,tweenTime);

			else if(!city.isHovered && colorTween.targetValue != normalColor)
				colorTween.Tween(normalColor,tweenTime);
		}
	}
}
