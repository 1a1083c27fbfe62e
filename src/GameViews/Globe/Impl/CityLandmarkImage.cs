/*
 * Shows a city's landmark sprite on the globe. Awake caches the Animator, and Start loads
 * placement data for the current city name, which marks the landmark dirty. Each Update reapplies
 * a dirty landmark's sprite, offset and scale, but only while drawing is enabled or tests run, and
 * keeps the child hierarchy's active state matching internalDrawLandmark. The child objects and
 * renderer are found by name on first use and then cached.
 */
using GameResources;
using GameResources.MapData;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using GameObject = UnityEngine.GameObject;
using Vector3 = UnityEngine.Vector3;

namespace GameViews.Globe.Impl
{
    public class CityLandmarkImage : MonoBehaviour
    {

        public bool internalDrawLandmark = false;
        public Vector3 cityNormal = Vector3.up;
        private GameObject _cityImageHierarchyRoot;
        private GameObject _cityImageWithOffsetObj;
        private SpriteRenderer _spriteRenderer;
        private bool _landmarkIsDirty;
        private string _cityName;
        private LandmarkImageData _imagePlacementInfo;
        private Animator _animator;
        /// <summary>
        /// The hash is computed once and shared by all instances, so showImage never rehashes the
        /// parameter name.
        /// </summary>
        private static readonly int showBoolAnimatorId = Animator.StringToHash("Show");

        /// <summary>
        /// Forwards to the Animator's "Show" bool, so it can only be used after Awake has cached
        /// the Animator.
        /// </summary>
        public bool showImage
        {
            get { return _animator.GetBool(showBoolAnimatorId); }
            set { _animator.SetBool(showBoolAnimatorId, value); }
        }

        public string cityName { get
            {
                return _cityName;
            }
            set
            {
                // Assigning the same name again leaves the landmark clean and avoids a redundant
                // refresh.
                if (_cityName != value)
                {
                    _cityName = value;
                    _landmarkIsDirty = true;
                }
            } }

        /// <summary>
        /// Unlike cityName, any assignment marks the landmark dirty, including the same instance or
        /// null.
        /// </summary>
        public LandmarkImageData imagePlacementInfo { get => _imagePlacementInfo; set
            {
                _imagePlacementInfo = value;
                _landmarkIsDirty = true;
            } }
        
        private void UpdateLandmarkSprite()
        {
            if (_landmarkIsDirty)
            {
                // The flag is cleared first, so a refresh happens at most once per change.
                _landmarkIsDirty = false;
                UpdateLandmarkFromInfo(imagePlacementInfo);
                if (Application.isPlaying)
                {
                    // Passes this object's world-space up direction to the material, and does so
                    // only in play mode.
                    spriteRenderer.material.SetVector("_CityNormal", this.transform.TransformDirection(Vector3.up));
                }
                
            }
        }

        public void UpdateLandmarkFromInfo(LandmarkImageData imagePlacementInfo)
        {
            if (imagePlacementInfo != null)
            {
                // For a city flagged as fake, the existing sprite is kept while offset and scale
                // are still applied.
                if (!mapData.cities[cityName].isFakeCity)
                {
                    spriteRenderer.sprite = imagePlacementInfo.sprite;
                }
                // The x and y offsets are scaled by separate fixed factors, and z is used
                // unchanged.
                Vector3 offset = imagePlacementInfo.offset;
                offset.x *= 0.061363637f;
                offset.y *= 0.064435646f;
                cityImageWithOffsetObj.transform.localPosition = offset;
                cityImageWithOffsetObj.transform.localScale = new Vector3(imagePlacementInfo.scale, imagePlacementInfo.scale, imagePlacementInfo.scale);
            } else
            {
                // With no placement data, the sprite is cleared and the scale is set to zero,
                // which hides the image.
                spriteRenderer.sprite = null;
                cityImageWithOffsetObj.transform.localPosition = Vector3.zero;
                cityImageWithOffsetObj.transform.localScale = Vector3.zero;
            }

        }

        static GameResources.IAssetData assetData => GameResources.Static.assetData;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        /// <summary>
        /// cityName must already be set when Start runs, because it selects the placement data.
        /// </summary>
        private void Start()
        {
            //initialize
            imagePlacementInfo = assetData.ImagePlacementForCity(cityName);
        }

        void Update()
        {
            if (internalDrawLandmark || Utils.Test.isRunningTests)
            {
                UpdateLandmarkSprite();
            }
            // SetActive is called only when the state differs, so an unchanged flag triggers no
            // work.
            if (internalDrawLandmark != cityImageHierarchyRoot.activeSelf)
            {
                cityImageHierarchyRoot.SetActive(internalDrawLandmark);
            }
        }

        GameObject cityImageHierarchyRoot
        {
            get
            {
                // A null check repeats the lookup if the cached object is missing or destroyed.
                if (_cityImageHierarchyRoot == null)
                {
                    _cityImageHierarchyRoot = gameObject.FindChildWithName("WithAspectOffset");
                }
                return _cityImageHierarchyRoot;
            }
        }

        GameObject cityImageWithOffsetObj
        {
            get
            {
                if (_cityImageWithOffsetObj == null)
                {
                    _cityImageWithOffsetObj = cityImageHierarchyRoot.FindChildWithName("WithPivotOffset").FindChildWithName("WithCustomOffset");
                }
                return _cityImageWithOffsetObj;
            }
        }

        SpriteRenderer spriteRenderer
        {
            get
            {
                if (_spriteRenderer == null)
                {
                    _spriteRenderer = cityImageWithOffsetObj.GetComponent<SpriteRenderer>();
                }
                return _spriteRenderer;
            }
        }

        static IMapData mapData => GameResources.Static.mapData;
    }
}
