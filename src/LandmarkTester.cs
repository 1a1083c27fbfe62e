/*
 * Editor helper that previews landmark images on a child CityLandmarkImage. Landmark data assets
 * are loaded lazily from the "Landmark Placements" Resources folder. Context-menu commands step to
 * the previous, next or a random landmark. Because it runs in edit mode, Update writes the
 * selected data into the image every frame. On enable in play mode, the selection is recovered
 * from the sprite the image already shows.
 */
using UnityEngine;

using GameViews.Globe.Impl;

[ExecuteInEditMode]
public class LandmarkTester : MonoBehaviour 
{
	CityLandmarkImage landmark;
	LandmarkImageData[] landmarks;
	public LandmarkImageData landmarkData;

	private void CheckData()
	{
		// The child component is looked up again on every call, so it follows changes to the
		// hierarchy.
		landmark = GetComponentInChildren<CityLandmarkImage>();
		
		if(landmarks.IsNullOrEmpty())
		{
			GetLandmarks();
		}
	}
	
	void Start () 
	{
	}

	void OnEnable()
	{
		CheckData();
		
		// This runs only in play mode, so edit-mode enabling keeps the inspector's current choice.
		if(Application.isPlaying)
		{
			landmarkData = FindLandmarkFromCurrentImage();
		}
	}

	/// <summary>
	/// Returns the first loaded asset whose sprite equals the displayed one. It returns null when
	/// no sprite is shown or nothing matches, which leaves Update idle.
	/// </summary>
	LandmarkImageData FindLandmarkFromCurrentImage()
	{
		if(landmark.imagePlacementInfo.sprite == null)
		{
			return null;
		}
		
		foreach (LandmarkImageData data in landmarks)
		{
			if(data.sprite == landmark.imagePlacementInfo.sprite)
			{
				return data;
			}
		}
		return null;
	}
	
	[ContextMenu("Get Previous Landmark")]
	public void GetPreviousLandmark()
	{
		CheckData();
		
		int landmarkDataIndex = landmarks.FindIndex(landmarkData);
		// The neighbour is read through GetRepeating using the current index minus one.
		landmarkData = landmarks.GetRepeating(landmarkDataIndex - 1);
		UpdateLandmark(landmarkData);
	}

	[ContextMenu("Get Next Landmark")]
	public void GetNextLandmark()
	{
		CheckData();
		
		int landmarkDataIndex = landmarks.FindIndex(landmarkData);
		landmarkData = landmarks.GetRepeating(landmarkDataIndex + 1);
		UpdateLandmark(landmarkData);
	}

	[ContextMenu("Get Random Landmark")]
	public void GetRandomLandmark()
	{
		CheckData();
		
		landmarkData = landmarks.GetRandomItem();
		UpdateLandmark(landmarkData);
	}
	
	//-----------------------------------------------
#pragma warning disable 0219, 0168
	void Update()
	{
		// Reapplying every frame keeps inspector edits to landmarkData visible at once.
		if(landmarkData != null)
			UpdateLandmark(landmarkData);
	}

	void UpdateLandmark(LandmarkImageData _landmarkData)
	{
		landmark.imagePlacementInfo = _landmarkData;
	}
	
	void GetLandmarks()
	{
		landmarks = Resources.LoadAll<LandmarkImageData>("Landmark Placements");
	}
}
