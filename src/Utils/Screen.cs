using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
	/// <summary>
	/// The window's size and mode, and the resolutions a player can pick from.
	/// </summary>
	public static class Screen
	{
		public static bool fullScreen { get { return UnityEngine.Screen.fullScreen; } }
		public static int width { get { return UnityEngine.Screen.width; } }
		public static int height { get { return UnityEngine.Screen.height; } }

		/// <summary>
		/// The size the game is shown at (the window's size when windowed, with the display's
		/// refresh rate).
		/// </summary>
		public static Resolution currentResolution
		{
			get
			{
				var resolution = UnityEngine.Screen.currentResolution;
				resolution.width = UnityEngine.Screen.width;
				resolution.height = UnityEngine.Screen.height;
				return resolution;
			}
		}

		public static void SetResolution(Resolution resolution, bool fullScreen)
		{
			UnityEngine.Screen.SetResolution(resolution.width, resolution.height, fullScreen);
		}

		/// <summary>
		/// Equal in size; the refresh rate doesn't count.
		/// </summary>
		public static bool ResolutionEquality(Resolution a, Resolution b)
		{
			return a.width == b.width && a.height == b.height;
		}

		/// <summary>
		/// The display's sizes, smallest first and each once; a window must also fit on the
		/// display.
		/// </summary>
		public static IList<Resolution> ViableResolutionsWhenFullscreenIs(bool fullScreen)
		{
			var display = UnityEngine.Screen.currentResolution;
			var viable = new List<Resolution>();
			foreach (var resolution in UnityEngine.Screen.resolutions)
			{
				if (!fullScreen && (resolution.width > display.width || resolution.height > display.height))
				{
					continue;
				}
				if (!viable.Exists(r => ResolutionEquality(r, resolution)))
				{
					viable.Add(resolution);
				}
			}
			viable.Sort(CompareSizes);
			return viable;
		}

		/// <summary>
		/// The largest in the list that is smaller than the given one, or null.
		/// </summary>
		public static Resolution? PreviousResolutionThanGivenInList(Resolution resolution, IList<Resolution> resolutions)
		{
			Resolution? previous = null;
			foreach (var candidate in resolutions)
			{
				if (CompareSizes(candidate, resolution) < 0 && (!previous.HasValue || CompareSizes(candidate, previous.Value) > 0))
				{
					previous = candidate;
				}
			}
			return previous;
		}

		/// <summary>
		/// The smallest in the list that is larger than the given one, or null.
		/// </summary>
		public static Resolution? NextResolutionThanGivenInList(Resolution resolution, IList<Resolution> resolutions)
		{
			Resolution? next = null;
			foreach (var candidate in resolutions)
			{
				if (CompareSizes(candidate, resolution) > 0 && (!next.HasValue || CompareSizes(candidate, next.Value) < 0))
				{
					next = candidate;
				}
			}
			return next;
		}

		static int CompareSizes(Resolution a, Resolution b)
		{
			int byWidth = a.width.CompareTo(b.width);
			return byWidth != 0 ? byWidth : a.height.CompareTo(b.height);
		}
	}
}
