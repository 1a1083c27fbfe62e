/*
 * Shows a transport sprite on the map and moves it each frame with a motion chosen from the
 * transport's kind. Setting transportName looks up the sprite, offset and scale and applies them
 * to the offset child. It then resets all motion state and picks an animation type from map data
 * and specific names. Each view update advances a time counter scaled by amplitudeMultiplier and
 * writes an offset and rotation to the image's RectTransform. This is skipped while the external
 * pause layer is active, or when a stationary transport's type does not keep moving. The sprite
 * and the shown value both feed a "Show" animator bool, and GetShownAlpha turns that animator's
 * state back into an alpha.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Cloud {
    public class TransportImage : ShowHideViewBase {
        [CanBeNull]
        private string _transportName = "";

        public string transportName {
            get => _transportName;
            set {
                // Assigning the current name again does nothing, so motion state is not reset.
                // Because the default is empty, assigning an empty name at the start is also
                // ignored.
                if (value == _transportName) {
                    return;
                }
                _transportName = value;
                // A null or empty name clears the sprite, which drops the animator's Show bool.
                // The motion state is still reset below.
                if (!string.IsNullOrEmpty(value)) {
                    var data = assetData.ImagePlacementForTransport(value);
                    SetImage(data);
                } else {
                    sprite = null;
                }
                SetupAnimationDataForTransport(value);
            }
        }

        public void SetImage(TransportImageData data) {
            sprite = data.sprite;

            // Move the animation target to the offset point.
            var offsetCoefficient = 0.4f;
            // Only 40% of the data's offset is applied, so an offset of (50, -20) places the child
            // at (20, -8). The scale is applied uniformly on all three axes.
            _transportImageWithTransportOffset.anchoredPosition = offsetCoefficient * data.offset;
            var scale = data.scale;
            _transportImageWithTransportOffset.localScale = new Vector3(scale, scale, scale);
        }

        private static GameResources.IAssetData assetData => GameResources.Static.assetData;
        private static GameResources.MapData.IMapData mapData => GameResources.Static.mapData;

        private GameResources.MapData.TransportSize _transportSize = GameResources.MapData.TransportSize.Normal;

        private float _amplitudeMultiplier = 1f;

        /// <summary>
        /// Names are hashed once for Animator calls. GetShownAlpha compares the state hashes with
        /// the current state's short name hash.
        /// </summary>
        private static readonly int kAnimatorShowParamHash = Animator.StringToHash("Show");
        private static readonly int kAnimatorHiddenStateNameHash = Animator.StringToHash("Hidden");
        private static readonly int kAnimatorShowStateNameHash = Animator.StringToHash("Show");
        private static readonly int kAnimatorHideStateNameHash = Animator.StringToHash("Hide");

        private enum AnimationType {
            None,
            Judder,
            SwayJudder,
            SlowJudder,
            SlowRock,
            Walk,
            BigWalk,
            Submersible,
            SubmersibleUp
        }

        /// <summary>
        /// Walk-cycle thresholds on the sine of time. Above kDownThreshold the body lifts; below it
        /// the height stays between 0 and kGround.
        /// </summary>
        private const float kDownThreshold = -0.3f;
        private const float kGround = 0.05f;

        private bool _stationary;
        private AnimationType _animationType = AnimationType.None;

        private bool _extraVerticalWave;
        private bool _shouldBeActiveWhenStationary;
        private bool _pivotAtBottom;

        private Vector2 _offset = Vector2.zero;
        private Vector2 _velocity = Vector2.zero;
        private Vector2 _targetOffset = Vector2.zero;
        private float _totalTime;
        private float _submersibleTimer;
        private float _rotation;
        private float _targetRotation;

        private Animator _showHideAnimator;

        public RectTransform _transportImageWithTransportOffset;
        public Image _transportImage;

        /// <summary>
        /// Makes the step event fire once per down phase. It is cleared whenever the cycle rises
        /// above kDownThreshold.
        /// </summary>
        private bool _hasStepped;

        public float amplitudeMultiplier {
            get => _amplitudeMultiplier;
            set => _amplitudeMultiplier = value;
        }

        public bool stationary {
            get => _stationary;
            set => _stationary = value;
        }

        private AnimationType animationType {
            get => _animationType;
            set => _animationType = value;
        }

        private GameResources.MapData.TransportSize transportSize {
            get => _transportSize;
            set => _transportSize = value;
        }

        private void SetupAnimationDataForTransport(string transportName) {
            // Every motion field is reset so that switching transports carries no motion over.
            // _stationary is not reset. _submersibleTimer and the size are set only for the names
            // that need them.
            _hasStepped = false;

            _totalTime = 0.0f;
            _offset = Vector2.zero;
            _rotation = 0.0f;
            _velocity = Vector2.zero;
            _targetOffset = Vector2.zero;
            _targetRotation = 0.0f;
            _animationType = AnimationType.None;
            _pivotAtBottom = false;
            // This overwrites any earlier amplitudeMultiplier, so callers must set the multiplier
            // after transportName.
            _amplitudeMultiplier = 1.0f;
            _extraVerticalWave = false;
            _shouldBeActiveWhenStationary = false;

            if (!string.IsNullOrEmpty(transportName)) {
                transportSize = mapData.TransportSizeFromTransportType(transportName);

                var category = mapData.TransportCategoryFromTransportType(transportName);
                var medium = mapData.TransportMediumFromTransportType(transportName);

                // The category chain picks a base type, and the name checks below run afterwards
                // and override it. A transport that matches nothing keeps None: it gets a zero
                // offset and zero rotation, but its transform is still written every frame.
                if (category == "cars" || transportName == "SteamShovel") {
                    animationType = AnimationType.Judder;
                } else if (category == "trains" || transportName == "AtmoticAirship") {
                    animationType = AnimationType.SwayJudder;
                } else if (category == "carriages" || transportName == "DonkeyCart" || transportName == "SteamBicycle" || transportName == "Ghazal") {
                    animationType = AnimationType.SlowJudder;
                } else if (category == "steamships" || category == "boats") {
                    _animationType = AnimationType.SlowRock;
                    _shouldBeActiveWhenStationary = true;
                } else if (category == "airships" || medium == "air") {
                    _animationType = AnimationType.SlowRock;
                    _extraVerticalWave = true;
                    _shouldBeActiveWhenStationary = true;

                    // Air transports other than Submersible rock about their bottom edge.
                    // ApplyTransportAnimation switches the pivot and corrects the position to
                    // match.
                    if (transportName != "Submersible") {
                        _pivotAtBottom = true;
                    }
                }

                if (transportName == "Camels" || transportName == "Horses" || transportName == "Elephant" || transportName == "Jaziba"
                    || transportName == "Chinthe") {
                    _animationType = AnimationType.Walk;
                } else if (transportName == "Walker" || transportName == "AgraCity" || transportName == "Icewalker") {
                    _animationType = AnimationType.BigWalk;
                }

                if (transportName == "HoverCar") {
                    _animationType = AnimationType.SlowRock;
                    _shouldBeActiveWhenStationary = true;
                }

                if (transportName == "HoverShip") {
                    _animationType = AnimationType.SlowRock;
                }

                if (transportName == "Submersible") {
                    _animationType = AnimationType.SubmersibleUp;

                    _shouldBeActiveWhenStationary = true;
                    // Starts in SubmersibleUp with a target height of 250. Once it is moving and
                    // two seconds have counted down, it switches to Submersible.
                    _submersibleTimer = 2.0f;
                }
            }
        }

        private Sprite sprite {
            get => _transportImage.sprite;
            set {
                _transportImage.sprite = value;
                // Outside play mode only the sprite changes, and the animator bool is left
                // untouched.
                if (Application.isPlaying) {
                    UpdateAnimatorShowParam();
                }
            }
        }

        private void Awake() {
            var showHideObj = gameObject.FindChildWithName("WithShowHideAnimation");
            _showHideAnimator = showHideObj.GetComponent<Animator>();
            _transportImageWithTransportOffset = showHideObj.FindChildWithName("WithTransportOffset").transform as RectTransform;
        }

        protected override void OnViewUpdate() {
            ApplyTransportAnimation();
            base.OnViewUpdate();
        }

        private void ApplyTransportAnimation() {
            // While externally paused, nothing moves and _totalTime stops advancing.
            if (GameData.Static.clock.IsLayerActive(GameData.ClockLayer.ExternalPause)) {
                return;
            }

            // Time advances before the stationary check, so periodic motions resume at a later
            // phase. A multiplier of 2 runs the sine motions twice as fast, and the random
            // amplitudes below are multiplied as well.
            float delta = _amplitudeMultiplier * Time.deltaTime;

            _totalTime += delta;

            if (_stationary && !_shouldBeActiveWhenStationary) {
                return;
            }

            if (_animationType == AnimationType.Judder) {
                // A fresh random offset every frame, within ±0.5 horizontally and ±1.5 vertically
                // times the amplitude.
                _offset = JudderWithAmplitude(1.0f * _amplitudeMultiplier);
            } else if (_animationType == AnimationType.SwayJudder) {
                _offset = DriftsWithFrequencyAndAmplitude(0.1f, 0.5f * _amplitudeMultiplier);
                _offset += JudderWithAmplitude(0.2f * _amplitudeMultiplier);
            } else if (_animationType == AnimationType.SlowJudder) {
                // When RandomFloat() is below 0.3, a new target is drawn. Offset and rotation then
                // close 30% of the remaining gap each frame.
                if (Utils.Random.RandomFloat() < 0.3f) {
                    _targetOffset = new Vector2(Utils.Random.RandomFloat(-1.0f, 1.0f), Utils.Random.RandomFloat(-2.0f, 2.0f));
                    _targetOffset *= _amplitudeMultiplier;
                    _targetRotation = Utils.Random.RandomFloat(-0.5f, 0.5f) * _amplitudeMultiplier;
                }
                _offset = Vector2.Lerp(_offset, _targetOffset, 0.3f);
                _offset += JudderWithAmplitude(0.2f * _amplitudeMultiplier);
                _rotation = Mathf.Lerp(_rotation, _targetRotation, 0.3f);
            } else if (_animationType == AnimationType.SlowRock) {
                float speed = 1.0f;
                // Huge transports rock at half speed, and transports with _extraVerticalWave bob
                // twice as high. A normal boat moves ±5 units with a period of about 2π/1.21 ≈ 5.2
                // s of scaled time and tilts up to ±1.5 degrees.
                if (_transportSize == GameResources.MapData.TransportSize.Huge) {
                    speed = 0.5f;
                }
                float verticalSpace = 1.0f;
                if (_extraVerticalWave) {
                    verticalSpace = 2.0f;
                }
                _offset = new Vector2(0.0f, verticalSpace * 5.0f * Mathf.Sin(speed * 1.21f * _totalTime));
                _rotation = 1.5f * Mathf.Sin(speed * 0.8f * _totalTime);
            } else if (_animationType == AnimationType.Walk || _animationType == AnimationType.BigWalk) {
                float amplitude = _animationType == AnimationType.BigWalk ? 20 : 8;
                float frequency = _animationType == AnimationType.BigWalk ? 1.5f : 3f;
                // Above kDownThreshold the sine is reshaped by the Utils.Maths helpers and lerped
                // to a height between kGround and 1. Below it, the height is lerped between 0 and
                // kGround. Mathf.Lerp clamps t, so the heights stay in those ranges whatever the
                // helpers return.
                float yOffset = Mathf.Sin(frequency * _totalTime);

                if (yOffset > kDownThreshold) {
                    yOffset = Utils.Maths.Ease(Utils.Maths.NormClamp(yOffset, kDownThreshold, 1.0f));
                    yOffset = Mathf.Lerp(kGround, 1.0f, yOffset);
                    _hasStepped = false;
                } else {
                    yOffset = Utils.Maths.NormClamp(yOffset, -1.0f, kDownThreshold);
                    yOffset = Mathf.Lerp(0.0f, kGround, yOffset);
                    // The step event fires only on the first frame of each down phase.
                    if (!_hasStepped) {
                        DynamicEvent.Raise("TransportAnimationDidStep");
                        _hasStepped = true;
                    }
                }

                // The shift puts heights between -0.8 and 0.2 before scaling, so a BigWalk at
                // multiplier 1 ranges from -16 to 4.
                yOffset -= 0.8f;

                // A slow sideways sway of ±25 units, with a period of 2π/0.2 ≈ 31 s of scaled
                // time.
                float xOffset = 25.0f * -Mathf.Cos(0.2f * _totalTime);

                _offset = new Vector2(xOffset * _amplitudeMultiplier, amplitude * yOffset * _amplitudeMultiplier);
            } else if (_animationType == AnimationType.Submersible || _animationType == AnimationType.SubmersibleUp) {
                float wiggle = Mathf.Sin(1.0f * _totalTime);
                float target = 0.0f;

                if (_animationType == AnimationType.Submersible) {
                    // In Submersible the target height is 0. Stopping, or running out the timer,
                    // switches to SubmersibleUp with a 4 s timer. In SubmersibleUp the target is
                    // 250. Once moving with the timer expired, it switches back with a
                    // RandomFloat(4, 10) timer and a 20-unit upward velocity kick.
                    if (_stationary || _submersibleTimer < 0.0f) {
                        _animationType = AnimationType.SubmersibleUp;
                        _submersibleTimer = 4.0f;
                    }
                } else {
                    if (!_stationary && _submersibleTimer < 0.0f) {
                        _animationType = AnimationType.Submersible;
                        _submersibleTimer = Utils.Random.RandomFloat(4.0f, 10.0f);
                        _velocity.y += 20.0f;
                    }

                    target = 250.0f;
                }

                // The timer counts down only while moving, so a stationary submersible stays in
                // its current mode.
                if (!_stationary) {
                    _submersibleTimer -= delta;
                }

                // A damped spring: the velocity gains 0.5% of the distance to the target, keeps
                // 90% of itself, and then moves the offset. From offset 0 towards 250, the first
                // frame's velocity is 1.25 × 0.9 = 1.125.
                float accelerationY = 0.005f * (target - _offset.y);

                _velocity.y += accelerationY;
                _velocity.y *= 0.9f;        // Damp

                _offset.y += _velocity.y;

                // The wiggle amplitude grows from 2 to 8 degrees as the offset's distance from 0
                // nears 250.
                float heightScale = Mathf.Abs(_offset.y) / 250.0f;
                heightScale = Mathf.Clamp01(heightScale);

                float wiggleRot = Mathf.Lerp(2.0f, 8.0f, heightScale);
                _rotation = wiggleRot * wiggle;
            }

            // _rotation is in degrees. It is converted to radians here and back to degrees below,
            // so the net rotation is _rotation degrees about the forward axis.
            float rotation = Mathf.PI * _rotation / 180.0f;

            RectTransform imageTransform = _transportImage.transform as RectTransform;

            imageTransform.pivot = _pivotAtBottom ? new Vector2(0.5f, 0.0f) : new Vector2(0.5f, 0.5f);

            // With a bottom pivot, the position is lowered by half the image height. The image
            // then sits where a centred pivot would put it, but rotates about its bottom edge.
            Vector2 pivotOffset = _pivotAtBottom ? new Vector2(0.0f, -0.5f * imageTransform.rect.height) : Vector2.zero;

            imageTransform.anchoredPosition = _offset + pivotOffset;
            imageTransform.localRotation = Quaternion.AngleAxis(Mathf.Rad2Deg * rotation, Vector3.forward);
        }

        private Vector2 JudderWithAmplitude(float amplitude) {
            return new Vector2(
                Utils.Random.RandomFloat(-0.5f, 0.5f) * amplitude,
                Utils.Random.RandomFloat(-1.5f, 1.5f) * amplitude
            );
        }

        private Vector2 DriftsWithFrequencyAndAmplitude(float frequency, float amplitude) {
            // When RandomFloat() is below frequency, a new target is drawn within ±25 by ±5 times
            // the amplitude. It reuses _targetOffset, which SlowJudder also uses. The result moves
            // 10% of the way from the current offset towards the target.
            if (Utils.Random.RandomFloat() < frequency) {
                _targetOffset = new Vector2(
                    Utils.Random.RandomFloat(-25.0f * amplitude, 25.0f * amplitude),
                    Utils.Random.RandomFloat(-5.0f * amplitude, 5.0f * amplitude)
                );
            }
            return Vector2.Lerp(_offset, _targetOffset, 0.1f);
        }

        private void UpdateAnimatorShowParam() {
            // The bool is true only when there is a sprite and the view is shown, so a view with
            // no transport stays hidden even while it is shown.
            _showHideAnimator.SetBool(kAnimatorShowParamHash, sprite != null && isShown);
        }

        /// <summary>
        /// Reads layer 0 of the animator. The alpha is 0 when the animator is inactive or in
        /// Hidden, the clamped normalized time in Show, and one minus it in any other state. For
        /// example, halfway through Hide gives 0.5.
        /// </summary>
        public override float GetShownAlpha() {
            if (!_showHideAnimator.isActiveAndEnabled) {
                return 0;
            }
            var stateInfo = _showHideAnimator.GetCurrentAnimatorStateInfo(0);
            var stateNameHash = stateInfo.shortNameHash;
            var normalizedTime = stateInfo.normalizedTime;

            if (stateNameHash == kAnimatorHiddenStateNameHash) {
                return 0;
            }
            if (stateNameHash == kAnimatorShowStateNameHash) {
                return Mathf.Clamp01(normalizedTime);
            }
            return Mathf.Clamp01(1 - normalizedTime);
        }

        /// <summary>
        /// The base handler is not called here. Showing and hiding happen only through the animator
        /// bool.
        /// </summary>
        protected override void OnShownValueChanged() {
            UpdateAnimatorShowParam();
        }
    }
}
