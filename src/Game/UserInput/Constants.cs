/*
 * Names of the mouse events that UserInput raises through DynamicEvent: click, double-click, hold
 * Begin/during/End, move, and scroll Begin/during/End, with main, alt, scroll-button and any
 * variants for clicks and holds.
 */
namespace Game.UserInput {
    public static class Constants {
        /// <summary>
        /// Click names are raised on the release frame of a press that moved less than 5 pixels;
        /// within the double-click window the double-click name replaces the main click.
        /// </summary>
        public static string kEvent_UserClickedMouse = "UserClickedMouse";
        public static string kEvent_UserAltClickedMouse = "UserAltClickedMouse";
        public static string kEvent_UserScrollClickedMouse = "UserScrollClickedMouse";
        /// <summary>
        /// Any variants are raised in addition to the specific button's event, so one listener can
        /// cover every button.
        /// </summary>
        public static string kEvent_UserAnyClickedMouse = "UserAnyClickedMouse";
        public static string kEvent_UserDoubleClickedMouse = "UserDoubleClickedMouse";

        public static string kEvent_UserHeldMouse_Begin = "UserHeldMouse_Begin";
        public static string kEvent_UserAltHeldMouse_Begin = "UserAltHeldMouse_Begin";
        public static string kEvent_UserScrollHeldMouse_Begin = "UserScrollHeldMouse_Begin";
        public static string kEvent_UserAnyHeldMouse_Begin = "UserAnyHeldMouse_Begin";

        public static string kEvent_UserHeldMouse = "UserHeldMouse";
        public static string kEvent_UserAltHeldMouse = "UserAltHeldMouse";
        public static string kEvent_UserScrollHeldMouse = "UserScrollHeldMouse";
        public static string kEvent_UserAnyHeldMouse = "UserAnyHeldMouse";

        public static string kEvent_UserHeldMouse_End = "UserHeldMouse_End";
        public static string kEvent_UserAltHeldMouse_End = "UserAltHeldMouse_End";
        public static string kEvent_UserScrollHeldMouse_End = "UserScrollHeldMouse_End";
        public static string kEvent_UserAnyHeldMouse_End = "UserAnyHeldMouse_End";

        public static string kEvent_UserMovedMouse = "UserMovedMouse";

        public static string kEvent_UserScrolledMouse_Begin = "UserScrolledMouse_Begin";
        public static string kEvent_UserScrolledMouse = "UserScrolledMouse";
        public static string kEvent_UserScrolledMouse_End = "UserScrolledMouse_End";
    }
}
