/// <summary>
/// Drag modes, drag spaces and start/stop dragging callbacks.
/// </summary>
public enum DragMode
{
    Hold,
    Click,
}

public enum DragSpace
{
    World,
    Screen,
}

public delegate void OnStartDraggingEvent();
public delegate void OnStopDraggingEvent();
