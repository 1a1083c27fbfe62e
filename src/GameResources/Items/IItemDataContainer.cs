using System;

using PlayMaker;

using GameData;
using GameData.EventLogic;
using Quest;
using GameData.Items;
using UnityEngine;
using Utils;
using Misc;

using Pickups;
using GameStateCategories;
using GameResources;

namespace GameResources.Items
{
	/// <summary>
	/// Serializable container holding item data through the unified container base.
	/// </summary>
	[Serializable]
	public class IItemDataContainer : IUnifiedContainer< IItemData >
	{
		
	}
}
