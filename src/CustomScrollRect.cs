/*
 * ScrollRect subclass that raises UnityEvents when a drag begins and ends, each after the base
 * class has handled the drag.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class CustomScrollRect : ScrollRect
{
	public UnityEngine.Events.UnityEvent onBeginDrag = new UnityEngine.Events.UnityEvent();
	public UnityEngine.Events.UnityEvent onEndDrag = new UnityEngine.Events.UnityEvent();

	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
		onBeginDrag.Invoke();
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);
		onEndDrag.Invoke();
	}
}
