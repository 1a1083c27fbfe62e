// Stands in for Unity's KeyCode (Unity's names and values, keyboard and mouse).
namespace UnityEngine
{
	/// <summary>
	/// Holds only some of Unity's members, each with Unity's number.
	/// </summary>
	public enum KeyCode
	{
		Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Minus = 45, Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54,
		Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Equals = 61, A = 97, D = 100, E = 101, Q = 113, R = 114, S = 115, W = 119, Z = 122, Delete = 127,
		Keypad0 = 256, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Home = 278, End = 279, PageUp = 280, PageDown = 281, F1 = 282, F5 = 286, RightShift = 303, LeftShift = 304,
		RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, Mouse0 = 323, Mouse1 = 324,
		Mouse2 = 325
	}
}
