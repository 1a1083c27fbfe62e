/*
 * Each frame fades and spins a child particle system of stars. Alpha is the larger of a
 * time-of-day factor and a camera-zoom factor. The spin is 360 degrees per game day on an axis
 * blended from the camera's forward vector toward the earth's up vector by zoom, around a pivot
 * blended from an offset in camera space toward the world origin. A missing camera controller,
 * clock or globe view falls back to fixed values.
 */
using UnityEngine;

namespace GameViews.Globe
{
	public class StarField : MonoBehaviour {
		public	Vector2			zoomedSpinPivotOffset;

		ParticleSystem			_particleSystem;
		ParticleSystem.Particle[] _particleBuffer;

		float					_currParticleAlpha = 1.0f;
		Utils.Time					_prevSpinUpdateTime;

		// Unity Overrides

		void Awake() {
			_particleSystem = gameObject.FindChildWithName( "Particle System").GetComponent<ParticleSystem>();
			// Sized once to the system's maximum, so GetParticles can fill it without
			// reallocating.
			_particleBuffer = new ParticleSystem.Particle[ _particleSystem.main.maxParticles ];

			_prevSpinUpdateTime = clock != null ? clock.currentTime : Utils.Time.zero;
		}

		void Update() {
			UpdateStarOpacity();
			UpdateSpin();
		}

		void UpdateStarOpacity ()
		{
			// Missing camera controls report float.MaxValue as the distance, which lies above the
			// 0.5 upper bound.
			var normalisedZoomedFactor = Utils.Maths.NormClamp(globeCameraDistanceFromSurface, min: 0.05f, max: 0.5f);

			var dayFrac = 1.0f / 24.0f;
			var maxTimeOpacityReductionFactor = 0.5f;

			// Distance in days, 0 to 0.5, between now and one hour (1/24 day) into the day,
			// wrapped so both sides count. The reduction grows with it up to a quarter of a day.
			var oppositeTimeOfDay = Mathf.Abs( Utils.Maths.Wrap(currTimeOfDayProportion - dayFrac, -0.5f, 0.5f));
			var normalisedTimeOpcacityReductionFactor = Utils.Maths.NormClamp( oppositeTimeOfDay, 0.0f, maxTimeOpacityReductionFactor * 0.5f );
			var normalisedDaytimeOpacityFactor = Mathf.Max(1.0f - normalisedTimeOpcacityReductionFactor, normalisedZoomedFactor);

			SetParticlesAlpha ( normalisedDaytimeOpacityFactor );
		}

		void UpdateSpin () {
			// With no clock the time stays put, so elapsed time is zero and no spin happens.
			var currTime = clock != null ? clock.currentTime : _prevSpinUpdateTime;
			var timeSincePrevUpdate = currTime - _prevSpinUpdateTime;

			_prevSpinUpdateTime = currTime;

			var cameraTransform = Camera.main.transform;
			var cameraRight = cameraTransform.right;
			var cameraUp = cameraTransform.up;

			var normalisedZoomedFactor = Utils.Maths.NormClamp( globeCameraDistanceFromSurface, globeCameraUserCameraFloor, 1.0f );
			var earthUp = globeView != null ? globeView.earthSphere.transform.up : Vector3.up;
			var spinAxis = Utils.Vector3.SphericalLerp( cameraTransform.forward, earthUp, normalisedZoomedFactor );

			var zoomedPivot = zoomedSpinPivotOffset.x * cameraRight + zoomedSpinPivotOffset.y * cameraUp;
			// At factor 0 the pivot is the camera-relative offset; at 1 it is the world origin.
			_particleSystem.transform.position = Vector3.Lerp( zoomedPivot, Vector3.zero, normalisedZoomedFactor );

			// One full turn per game day, so one game hour gives 15 degrees.
			var angleDeg = (360.0f * timeSincePrevUpdate).daysFloat;
			_particleSystem.transform.Rotate( spinAxis, angleDeg, Space.World );
		}

		void SetParticlesAlpha ( float newAlpha ) {
			// Skips rewriting particles when alpha is unchanged. Only particles alive now get the
			// new alpha; those emitted later keep the system's own start colour.
			if (newAlpha != _currParticleAlpha ) {
				_currParticleAlpha = newAlpha;
				
				var numParticles = _particleSystem.GetParticles( _particleBuffer );
				for (int i = 0; i < numParticles; ++i ) {

					var color = (Color)_particleBuffer[i].startColor;
					color.a = newAlpha;
					_particleBuffer[i].startColor = color;
				}
				_particleSystem.SetParticles( _particleBuffer, numParticles );
			}
		}

		static Game.GlobeCameraControls globeCameraControls { get { return Game.Static.globeCameraControls; } }

		static float globeCameraDistanceFromSurface { get {
				return globeCameraControls != null ? globeCameraControls.distanceFromSurface : float.MaxValue;
			} }

		static float globeCameraUserCameraFloor { get {
				return globeCameraControls != null ? globeCameraControls.userCameraFloor : 0.0f;
			} }

		static GameData.IClock clock { get { return GameData.Static.clock; } }

		static float currTimeOfDayProportion { get { return clock != null ? clock.currentTimeOfDay.daysFloat : 0.0f; } }

		static IGlobeView globeView { get { return Static.globeView; } }
	}
}
