/*
 * Event name strings for globe camera zoom, travel tracking and user interaction, kept in one
 * place so code raising and code handling them uses identical text.
 */
namespace Game
{
    public static class GlobeCameraConstants
    {
        public const string kEvent_CameraWillZoomInOnObject = "CameraWillZoomInOnObject";
        public const string kEvent_CameraWillZoomOutFromObject = "CameraWillZoomOutFromObject";
        public const string kEvent_CameraDidZoomInOnObject = "CameraDidZoomInOnObject";
        public const string kEvent_CameraDidZoomOutFromObject = "CameraDidZoomOutFromObject";
        public const string kEvent_CameraWillTravelTrackObject = "CameraWillTravelTrackObject";
        public const string kEvent_CameraLostTravelTracking = "CameraLostTravelTracking";
        public const string kEvent_UserInteractedWithGlobeCamera = "UserInteractedWithGlobeCamera";
    }
}
