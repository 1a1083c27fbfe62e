/*
 * Draws a sprite that circles behind the globe on a path tied to the game clock and always faces
 * the main camera. It fades in only while the globe camera is closer to the surface than a set
 * distance. Each frame Update eases a show proportion toward 0 or 1, places the sprite from it,
 * then derives the sprite's alpha from it, optionally dimmed by time of day.
 */
using Game;
using GameData;
using UnityEngine;

namespace GameViews.Globe
{
    public class SunOrMoon : MonoBehaviour
    {
        public float distanceBehindEarth = 10f;
        public float timeOfDayProportionOffset;
        public Vector2 orbitOffset = Vector2.zero;
        public float orbitRadius = 10f;
        public float maxGlobeCameraDistanceFromSurfaceToShow = 1f;
        public float showHideSpeed = 1f;
        public bool applyMoonAlpha;
        public float opacityBlendStartRadius = 1f;

        SpriteRenderer _spriteRenderer;
        /// <summary>
        /// This eased 0..1 value drives both the slide out from behind the globe and the fade. It
        /// starts at 0, so the sprite begins hidden.
        /// </summary>
        float _currentShowProportion;
        
        void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        void Update()
        {
            var targetProportion = shouldBeVisible ? 1f : 0f;
            _currentShowProportion = Utils.Maths.MoveTowards(_currentShowProportion, targetProportion, showHideSpeed * Time.deltaTime);

            UpdateSunTransform();

            // Opacity reaches full when the proportion reaches opacityBlendStartRadius. With 0.5,
            // a proportion of 0.25 gives opacity 0.5.
            var opacity  = Mathf.Clamp01(Utils.Maths.ConvertBetweenRanges(_currentShowProportion, 0, opacityBlendStartRadius, 0f, 1f));

            if (applyMoonAlpha)
            {
                // Wraps the time of day into -0.5..0.5 and takes its magnitude, so times near 0 or
                // 1 give small values and 0.5 gives the largest.
                var proportionFromMidnight = Mathf.Abs(Utils.Maths.Wrap(currTimeOfDayProportion, -0.5f, 0.5f));
                var proportionRemainingTillDark = 1 - Utils.Maths.NormClamp(proportionFromMidnight, 0, 0.25f);
                opacity *= proportionRemainingTillDark;
            }

            var color = _spriteRenderer.color;
            color.a = opacity;
            _spriteRenderer.color = color;

            // Disabling the renderer at zero opacity stops it drawing an invisible sprite.
            _spriteRenderer.enabled = opacity > 0;
        }

        void UpdateSunTransform()
        {
            var cameraTransform = Camera.main.transform;
            
            var cameraPosition = cameraTransform.position;
            var cameraForward = cameraTransform.forward;
            var cameraUp = cameraTransform.up;
            var cameraRight = cameraTransform.right;
            
            var earthPos = globeView != null ? globeView.earthSphere.transform.position : Vector3.zero;
            
            var lookDirection = cameraForward;
            // The hidden resting point lies on the camera's view direction, past the globe centre.
            var positionBehindEarth = earthPos + distanceBehindEarth * lookDirection;
            
            var orbitPosOffset = orbitOffset.x * cameraRight + orbitOffset.y * cameraUp;
            
            // One full day turns the orbit once around the view axis. A proportion of 0.25 with no
            // offset rotates camera-up by 90 degrees.
            var timeOfDayDegRotation = (currTimeOfDayProportion + timeOfDayProportionOffset) * 360;
            var orbitRotation = Quaternion.AngleAxis(timeOfDayDegRotation, cameraForward);
            var orbitOffsetUnitFromCentre = orbitRotation * cameraUp;
            var orbitPosOffsetFromCentre = orbitRadius * orbitOffsetUnitFromCentre;

            var fullyVisiblePosition = positionBehindEarth + orbitPosOffset + orbitPosOffsetFromCentre;

            // At proportion 0 the sprite sits at the hidden point, and at 1 it is at its full
            // orbit position.
            var position = Vector3.Lerp(positionBehindEarth, fullyVisiblePosition, _currentShowProportion);
            transform.position = position;
            
            transform.LookAt(cameraPosition, cameraUp);
        }

        bool shouldBeVisible => globeCameraDistanceFromSurface < maxGlobeCameraDistanceFromSurfaceToShow;

        static GlobeCameraControls globeCameraControls => Game.Static.globeCameraControls;

        /// <summary>
        /// Without camera controls the distance is float.MaxValue, so the sprite never shows.
        /// </summary>
        static float globeCameraDistanceFromSurface =>
            globeCameraControls != null ? globeCameraControls.distanceFromSurface : float.MaxValue;

        static IClock clock => GameData.Static.clock;
        
        /// <summary>
        /// Without a clock the time falls back to 0, and without a globe view the globe centre
        /// falls back to the world origin.
        /// </summary>
        static float currTimeOfDayProportion => clock != null ? clock.currentTimeOfDay.daysFloat : 0;
        
        static IGlobeView globeView => global::GameViews.Static.globeView;
    }
}
