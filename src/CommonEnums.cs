/// <summary>
/// Curve smoothing, screenshot format and timer state options.
/// </summary>
public enum AnimationCurveSmoothingType
{
    Auto,
    Linear,
    Smooth,
}

public enum ScreenshotExportFormat
{
    PNG,
    JPEG,
}

public enum TimerState
{
    Stopped,
    Paused,
    Playing,
}
