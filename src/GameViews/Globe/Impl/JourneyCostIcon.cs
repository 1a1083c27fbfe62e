/*
 * Shows a price tag on the UI canvas over the midpoint of a target journey on the globe. Each
 * frame, Update moves it to the projected screen position of that midpoint and eases its opacity
 * toward a target. The target opacity depends on whether the point faces the camera and how far
 * away it is, while the scale follows the camera distance directly. Setting isShown to false lets
 * the icon fade out, and Update deactivates the object once its opacity reaches zero. The colour
 * and cost setters write to components found in Awake, so they must not be used before Awake.
 */
using GameData.Journeys;
using GameResources.MapData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Globe.Impl
{
    public class JourneyCostIcon : MonoBehaviour
    {
        public enum ColourScheme
        {
            Available,
            Unavailable
        }

        /// <summary>
        /// Colours pushed into the text and background by the colourScheme setter.
        /// </summary>
        public Color availableForegroundColour   = Color.black;
        public Color abailableBackgroundColour   = Color.yellow;
        public Color unavailableForegroundColour = Color.white;
        public Color unavailableBackgroundColour = Color.red;

        /// <summary>
        /// Camera-distance ranges used by CalcDesiredOpacityAndScale. Opacity is derived from the
        /// 5..7 fade range, and scale from the 4..20 range down to scaleDownProportion.
        /// </summary>
        public float fadeOutStartDistance = 5f;
        public float fadeOutEndDistance   = 7f;
        public float scaleDownProportion  = 0.5f;
        public float scaleStartDistance    = 4f;
        public float scaleEndDistance      = 20f;
        /// <summary>
        /// Maximum opacity change per second when easing toward the desired opacity.
        /// </summary>
        public float iconFadeSpeed        = 1f;

        private float _currOpacity;
        private ColourScheme _colourScheme = ColourScheme.Available;

        /// <summary>
        /// Setting true reactivates the object at once. Setting false only changes the flag, so the
        /// fade-out can run before Update deactivates the object. An inactive object gets no Update
        /// calls, so this setter is how it comes back.
        /// </summary>
        public bool isShown
        {
            get { return _isShown; }
            set 
            { 
                _isShown = value;
                if (value)
                    gameObject.SetActive(value);
            }
        }
        private bool _isShown = true;

        /// <summary>
        /// Writes go straight to the RectTransform. Each UpdateIcon call overwrites this with the
        /// projected position.
        /// </summary>
        public Vector3 screenPos
        {
            get { return _rectTransform.position; }
            set { _rectTransform.position = value;}
        }

        /// <summary>
        /// The Unavailable branch sets the text to white directly instead of reading a colour
        /// field.
        /// </summary>
        public ColourScheme colourScheme
        {
            get { return _colourScheme;}
            set
            {
                if (value == ColourScheme.Available)
                {
                    _costText.color             = availableForegroundColour;
                    _backgroundImage.color      = abailableBackgroundColour;
                }
                else
                {
                    _costText.color             = Color.white;
                    _backgroundImage.color      = unavailableBackgroundColour;
                }
                _colourScheme = value;
            }
        }

        /// <summary>
        /// Shows only the pounds part of the value, prefixed with a pound sign.
        /// </summary>
        public GameData.MoneyValue cost
        {
            get { return _cost; }
            set
            {
                _costText.text              = "£" + value.pounds;
                _cost                       = value;
            }
        }

        /// <summary>
        /// Only a changed journey triggers a refresh. It calls UpdateIcon with a zero time step so
        /// the position and scale update at once.
        /// </summary>
        public IJourneyInfo targetJourney
        {
            get { return _targetJourney; }
            set
            {
                if (value != _targetJourney)
                {
                    _targetJourney  = value;
                    UpdateIcon(0f);
                }
            }
        }

        /// <summary>
        /// Resolved each time through the static accessor. journeyManager falls back to null when
        /// there is no globe view.
        /// </summary>
        private static IGlobeView globeView => Static.globeView;
        private static IJourneyManager journeyManager => (globeView != null) ? globeView.journeyManager : null;

        private RectTransform _rectTransform;
        private Image _backgroundImage;
        private TMP_Text _costText;
        private GameData.MoneyValue _cost;
        private IJourneyInfo _targetJourney;

        private CanvasGroup _canvasGroup;

        private void Awake()
        {
            _rectTransform  =  gameObject.GetComponent<RectTransform>();
            _backgroundImage = gameObject.GetComponent<Image>();
            _costText       = gameObject.FindChildWithName("CostText").GetComponent<TMP_Text>();
            _canvasGroup       = gameObject.GetComponent<CanvasGroup>();
            // Starts fully transparent, so a new icon fades in from zero.
            _canvasGroup.alpha = 0f;
        }

        public void Update()
        {
            UpdateIcon(Time.deltaTime);
            // Deactivation waits until both the flag is off and the fade has reached exactly zero.
            if (!isShown && _currOpacity == 0f)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the world position of the point halfway along the target journey's surface
        /// distance, which is used as its globe normal. Without a target it returns Vector3.zero,
        /// and CalcDesiredOpacityAndScale treats that as hidden.
        /// </summary>
        private Vector3 CalculateGlobeNormal()
        {
            if (targetJourney != null)
            {
                // calculate the image screen position
                return GlobeMaths.CoordinatesToWorld(targetJourney.GetCoordinatesAtDistance(0.5f * targetJourney.surfaceDistance));
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Each call places the icon, moves the current opacity toward its target by at most
        /// iconFadeSpeed × deltaTime, and applies the scale directly without easing.
        /// </summary>
        private void UpdateIcon(float deltaTime)
        {
            var iconNormal = CalculateGlobeNormal();
            var iconWorldPos = globeView.GlobeNormalToWorldPosition(iconNormal);
            var iconUIPos = globeView.WorldPositionToUIPosition(iconWorldPos);

            _rectTransform.position = iconUIPos;

            float desiredOpacity, desiredScale;
            CalcDesiredOpacityAndScale(iconNormal, iconWorldPos, out desiredOpacity, out desiredScale);

            _currOpacity = Utils.Maths.MoveTowards(_currOpacity, desiredOpacity, iconFadeSpeed * deltaTime);
            _canvasGroup.alpha = _currOpacity;

            transform.localScale = new Vector3(desiredScale, desiredScale, desiredScale);
        }

        /// <summary>
        /// Opacity is zero when the icon is hidden, has no target, or its point is on the far side
        /// of the globe. Otherwise the camera distance is converted from the
        /// fadeOutEnd..fadeOutStart range into 0..1 and clamped.
        /// </summary>
        private void CalcDesiredOpacityAndScale(Vector3 iconNormal, Vector3 iconWorldPos, out float opacity, out float scale)
        {
            float distFromCamera = (Camera.main.transform.position - iconWorldPos).magnitude;

            if (isShown && iconNormal != Vector3.zero)
            {
                bool isNormalDirectionTowardsCamera = globeView.IsNormalOnThisSideOfWorld(iconNormal);

                float desiredOpacity = 0f;
                if (isNormalDirectionTowardsCamera)
                {
                    desiredOpacity = Utils.Maths.Clamp01(Utils.Maths.ConvertBetweenRanges(distFromCamera, fadeOutEndDistance, fadeOutStartDistance, 0f, 1f));
                }
                opacity = desiredOpacity;
            }
            else
            {
                opacity = 0f;
                scale = scaleDownProportion;
            }

            // Scale always comes from this line. The camera distance is converted from the
            // scaleEnd..scaleStart range into scaleDownProportion..1, then kept within those
            // bounds.
            scale = Mathf.Clamp(Utils.Maths.ConvertBetweenRanges(distFromCamera, scaleEndDistance, scaleStartDistance, scaleDownProportion, 1f), scaleDownProportion, 1f);
        }
    }
}
