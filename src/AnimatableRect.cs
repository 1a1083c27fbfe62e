using System.Collections;
using UnityEngine;

/// <summary>
/// Animates its RectTransform into a new layout: the change is applied to find the end layout,
/// then the rect moves there from where it was over the duration, eased, and onComplete runs.
/// A new Animate starts from wherever the rect is.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class AnimatableRect : MonoBehaviour
{
	/// <summary>
	/// A layout change to animate, or what to run when the animation ends.
	/// </summary>
	public delegate void AnimationCallback();

	Coroutine _animation;

	public bool animating { get { return _animation != null; } }

	public RectTransform rectTransform { get { return (RectTransform)transform; } }

	public void Animate(float duration, AnimationCallback change, AnimationCallback onComplete = null)
	{
		var rect = rectTransform;
		if (_animation != null)
		{
			StopCoroutine(_animation);
			_animation = null;
		}

		var from = RectLayout.Of(rect);
		change();
		var to = RectLayout.Of(rect);

		if (duration <= 0f || !gameObject.activeInHierarchy)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}
		from.ApplyTo(rect);
		_animation = StartCoroutine(AnimateCoroutine(rect, from, to, duration, onComplete));
	}

	IEnumerator AnimateCoroutine(RectTransform rect, RectLayout from, RectLayout to, float duration, AnimationCallback onComplete)
	{
		float elapsed = 0f;
		while (elapsed < duration)
		{
			yield return null;
			elapsed += UnityEngine.Time.unscaledDeltaTime;
			RectLayout.Lerp(from, to, Utils.Maths.Ease(elapsed / duration)).ApplyTo(rect);
		}
		_animation = null;
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// The parts of a rect's layout that a change may move.
	/// </summary>
	struct RectLayout
	{
		Vector2 _anchoredPosition;
		Vector2 _sizeDelta;

		public static RectLayout Of(RectTransform rect)
		{
			RectLayout layout;
			layout._anchoredPosition = rect.anchoredPosition;
			layout._sizeDelta = rect.sizeDelta;
			return layout;
		}

		public static RectLayout Lerp(RectLayout a, RectLayout b, float t)
		{
			RectLayout layout;
			layout._anchoredPosition = Vector2.Lerp(a._anchoredPosition, b._anchoredPosition, t);
			layout._sizeDelta = Vector2.Lerp(a._sizeDelta, b._sizeDelta, t);
			return layout;
		}

		public void ApplyTo(RectTransform rect)
		{
			rect.anchoredPosition = _anchoredPosition;
			rect.sizeDelta = _sizeDelta;
		}
	}
}
