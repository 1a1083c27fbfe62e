namespace GameViews.CameraControls {
    /// <summary>
    /// The zoom and focus buttons for the globe camera.
    /// </summary>
    public interface ICameraControlsView : IShowHideView {
        float speed { get; set; }
        bool resetSpeedOnFullyShown { get; set; }
    }
}
