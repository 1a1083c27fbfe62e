/*
 * Editor helper that previews transport images on a child TransportImage. Transport data assets
 * are loaded lazily from the "Transport Placements" Resources folder. Context-menu commands step
 * to the previous, next or a random entry. Because it runs in edit mode, Update reapplies the
 * selected data every frame. On enable in play mode, the selection is recovered by matching the
 * sprite currently shown.
 */
using UnityEngine;

using GameViews.Cloud;

[ExecuteInEditMode]
public class TransportTester : MonoBehaviour 
{
	TransportImage transport;
	TransportImageData[] transports;
	public TransportImageData transportData;

	private void CheckData()
	{
		// The child component is looked up again on every call, so it follows changes to the
		// hierarchy.
		transport = GetComponentInChildren<TransportImage>();
		
		// Assets are loaded only when IsNullOrEmpty reports the array as null or empty.
		if(transports.IsNullOrEmpty())
		{
			GetTransports();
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
			transportData = FindTransportFromCurrentImage();
		}
	}

	/// <summary>
	/// Returns the first loaded asset whose sprite equals the displayed sprite. It returns null
	/// when none is displayed or nothing matches.
	/// </summary>
	TransportImageData FindTransportFromCurrentImage()
	{
		if(transport._transportImage.sprite == null)
		{
			return null;
		}

		foreach (TransportImageData data in transports)
		{
			if(data.sprite == transport._transportImage.sprite)
			{
				return data;
			}
		}
		return null;
	}
	
	[ContextMenu("Get Previous Transport")]
	public void GetPreviousTransport()
	{
		CheckData();
		
		int transportDataIndex = transports.FindIndex(transportData);
		transportData = transports.GetRepeating(transportDataIndex - 1);
		UpdateTransport(transportData);
	}

	[ContextMenu("Get Next Transport")]
	public void GetNextTransport()
	{
		CheckData();
		
		int transportDataIndex = transports.FindIndex(transportData);
		// The neighbour is read through GetRepeating using the current index plus one.
		transportData = transports.GetRepeating(transportDataIndex + 1);
		UpdateTransport(transportData);
	}

	[ContextMenu("Get Random Transport")]
	public void GetRandomTransport()
	{
		CheckData();
		
		transportData = transports.GetRandomItem();
		UpdateTransport(transportData);
	}
	
	//-----------------------------------------------
#pragma warning disable 0219, 0168
	void Update()
	{
		// Reapplying every frame keeps inspector edits to transportData visible at once.
		if(transportData != null)
			UpdateTransport(transportData);
	}

	void UpdateTransport(TransportImageData _transportData)
	{
		transport.SetImage(_transportData);
	}
	
	void GetTransports()
	{
		transports = Resources.LoadAll<TransportImageData>("Transport Placements");
	}
}
