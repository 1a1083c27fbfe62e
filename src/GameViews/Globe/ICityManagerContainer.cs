/*
 * Declares a serializable, non-generic subclass of IUnifiedContainer closed over ICityManager.
 */
using System;
using GameData;
using UnityEngine;

namespace GameViews.Globe {
	[Serializable]
	public class ICityManagerContainer : IUnifiedContainer<ICityManager> {
	}
}
