using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Resource loading helpers.
/// </summary>
public static class ResourceX
{
	/// <summary>
	/// Every asset of type T in the resources folder, keyed by asset name.
	/// </summary>
	public static IDictionary<string, T> LoadAll<T>(string folder) where T : Object
	{
		var assets = new Dictionary<string, T>();
		foreach (var asset in Resources.LoadAll<T>(folder))
		{
			assets[asset.name] = asset;
		}
		return assets;
	}
}
