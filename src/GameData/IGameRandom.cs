using System;
using System.Collections.Generic;

namespace GameData {
	/// <summary>
	/// Seeded randomness: the playthrough's seed index, and values and picks that vary with it but
	/// stay the same for the same seed and string.
	/// </summary>
	public interface IGameRandom {
		int debugFixedSeedIndex { get; set; }
		int seedIndex { get; set; }
		void StartNewSeed();
		string currentSeedString { get; }

		float TweakValueForString(string sourceString);
		int TweakIndexForArrayWithSeedString(int numElementsInArray, string seedString);
		T TweakElementFromArrayWithSeedString<T>(IList<T> array, string seedString);
		IList<T> CreateBooleanCombinationFromArrayWithSeed<T>(IList<T> sourceArray, int numElementsToChoose, string seedString);
		T PickViableElementFromArray<T>(ICollection<T> inputElements, float expectedNumberOfRejections);
		U PickViableElementFromArray<T, U>(ICollection<T> inputElements, Func<T, U> rule, float expectedNumberOfRejections);
	}
}
