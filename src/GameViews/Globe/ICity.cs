using GameResources.MapData;
using UnityEngine;

namespace GameViews.Globe {
	/// <summary>
	/// A city marker on the globe, read only.
	/// </summary>
	public interface ICity {
		ICityInfo cityInfo { get; }
		bool isSelected { get; }
		bool isHovered { get; }

		GameObject GetGameObject();
	}

	/// <summary>
	/// A city marker whose state flags the globe controller sets. Implemented by City.
	/// </summary>
	public interface IMutableCity : ICity {
		new bool isSelected { get; set; }
		new bool isHovered { get; set; }
		bool isCurrentLocation { get; set; }
		bool isAvailableDestination { get; set; }
		bool hasClue { get; set; }
		bool isBeingDemonstrated { get; set; }
		bool showCity { get; set; }
		bool showCityImage { get; set; }
	}
}
