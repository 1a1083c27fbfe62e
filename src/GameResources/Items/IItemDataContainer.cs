/*
 * Gives the generic IUnifiedContainer a concrete, [Serializable] type over IItemData.
 */
using System;


using GameData;
using UnityEngine;
using Utils;

using GameResources;

namespace GameResources.Items
{
	[Serializable]
	public class IItemDataContainer : IUnifiedContainer< IItemData >
	{
		
	}
}
