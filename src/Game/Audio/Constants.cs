/*
 * Global switches for audio features; AudioscapeController checks kDisableAudioscapes before
 * building audioscapes.
 */
using UnityEngine;

namespace Game.Audio {

	public static class Constants {

		public static readonly bool kDisableMusic = false;
		public static readonly bool kDisableAudioscapes = false;
		public static readonly bool kDisableStings = false;

	}

}
