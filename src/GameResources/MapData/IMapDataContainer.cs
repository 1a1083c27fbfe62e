/*
 * Serializable holder for an IMapData reference, built on IUnifiedContainer.
 */
using System;
using UnityEngine;
using GameData;
using Newtonsoft.Json;
using Parse;

namespace GameResources.MapData {
    [Serializable]
    public class IMapDataContainer : IUnifiedContainer<IMapData> { }
}
