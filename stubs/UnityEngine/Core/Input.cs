// Stands in for Unity's Input: keys, mouse buttons, pointer position, axes and the input manager's
// buttons, read from the state the start feeds in (stand-in only: SimulateKey, SimulatePointer,
// SimulateScroll). A fed change shows on the next frame; GetKeyDown/Up are true on the frame the key went
// down/up; a fed scroll lasts one frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_wanted = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_now = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_before = new HashSet<KeyCode>();
		static Vector3 s_wantedPointer;
		static Vector3 s_pointer;
		static Vector3 s_pointerDelta;
		static Vector2 s_wantedScroll;
		static Vector2 s_scroll;

		// Buttons of the input manager (the game's project settings and Unity's defaults).
		static readonly Dictionary<string, KeyCode[]> s_buttons = new Dictionary<string, KeyCode[]>
		{
			{ "Click", new[] { KeyCode.Mouse0 } },
			{ "Alt Click", new[] { KeyCode.Mouse1 } },
			{ "Scroll Click", new[] { KeyCode.Mouse2 } },
			{ "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
			{ "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
			{ "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } },
			{ "Jump", new[] { KeyCode.Space } },
			{ "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter } },
			{ "Cancel", new[] { KeyCode.Escape } },
		};

		// Stand-in only: a key goes down or up from the next frame.
		public static void SimulateKey(KeyCode key, bool down)
		{
			lock (s_wanted)
			{
				if (down) s_wanted.Add(key);
				else s_wanted.Remove(key);
			}
		}

		// Stand-in only: the pointer moves to a screen position, a mouse button (0 main, 1 right, 2 middle)
		// down or up, from the next frame.
		public static void SimulatePointer(Vector3 screenPosition, bool down, int button = 0)
		{
			lock (s_wanted)
			{
				s_wantedPointer = screenPosition;
				if (down) s_wanted.Add(KeyCode.Mouse0 + button);
				else s_wanted.Remove(KeyCode.Mouse0 + button);
			}
		}

		// Stand-in only: the wheel turns by this many notches on the next frame (y > 0 away from the player).
		public static void SimulateScroll(Vector2 notches)
		{
			lock (s_wanted) s_wantedScroll += notches;
		}

		internal static void NextFrame()
		{
			lock (s_wanted)
			{
				s_before = s_now;
				s_now = new HashSet<KeyCode>(s_wanted);
				s_pointerDelta = s_wantedPointer - s_pointer;
				s_pointer = s_wantedPointer;
				s_scroll = s_wantedScroll;
				s_wantedScroll = Vector2.zero;
			}
			// Shift is ignored, and the letter keys' codes are lowercase characters, so letters
			// always come out lowercase. Keypad digits and punctuation add nothing. Unity's
			// inputString gives the characters actually typed.
			var typed = new System.Text.StringBuilder();
			foreach (var key in s_now)
			{
				if (s_before.Contains(key)) continue;
				if (key >= KeyCode.A && key <= KeyCode.Z) typed.Append((char)key);
				else if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) typed.Append((char)key);
				else if (key == KeyCode.Space) typed.Append(' ');
				else if (key == KeyCode.Backspace) typed.Append('\b');
				else if (key == KeyCode.Return || key == KeyCode.KeypadEnter) typed.Append('\n');
			}
			inputString = typed.ToString();
		}

		internal static void Reset()
		{
			lock (s_wanted)
			{
				s_wanted.Clear();
				s_now = new HashSet<KeyCode>();
				s_before = new HashSet<KeyCode>();
				s_wantedPointer = s_pointer = s_pointerDelta = Vector3.zero;
				s_wantedScroll = s_scroll = Vector2.zero;
				inputString = "";
			}
		}

		public static bool GetKey(KeyCode key) { return s_now.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_now.Contains(key) && !s_before.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_now.Contains(key) && s_before.Contains(key); }

		/// <summary>
		/// Only GetKeyUp has a by-name overload in this stub. Unity also has GetKey(string) and
		/// GetKeyDown(string).
		/// </summary>
		public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

		static KeyCode KeyFromName(string name)
		{
			string n = name.ToLowerInvariant();
			if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return (KeyCode)n[0];
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
			if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
			if (n.Length >= 2 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
			// Only these names and the letter, digit, keypad-digit and function-key forms above
			// resolve. Any other name Unity accepts, such as "insert" or "[+]", throws here.
			switch (n)
			{
				case "space": return KeyCode.Space;
				case "return": return KeyCode.Return;
				case "enter": return KeyCode.KeypadEnter;
				case "escape": return KeyCode.Escape;
				case "backspace": return KeyCode.Backspace;
				case "tab": return KeyCode.Tab;
				case "delete": return KeyCode.Delete;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left alt": return KeyCode.LeftAlt;
				case "right alt": return KeyCode.RightAlt;
				case "home": return KeyCode.Home;
				case "end": return KeyCode.End;
				case "page up": return KeyCode.PageUp;
				case "page down": return KeyCode.PageDown;
				case "mouse 0": return KeyCode.Mouse0;
				case "mouse 1": return KeyCode.Mouse1;
				case "mouse 2": return KeyCode.Mouse2;
			}
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		static KeyCode[] Button(string name)
		{
			KeyCode[] keys;
			if (!s_buttons.TryGetValue(name, out keys)) throw new ArgumentException("Input Button " + name + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
			return keys;
		}

		public static bool GetButton(string buttonName) { return Button(buttonName).Any(GetKey); }
		public static bool GetButtonDown(string buttonName) { return Button(buttonName).Any(GetKeyDown); }
		public static bool GetButtonUp(string buttonName) { return Button(buttonName).Any(GetKeyUp); }

		/// <summary>
		/// Unity's GetAxis eases keyboard axes toward their target by the axis's sensitivity and
		/// gravity. Here it returns the raw value, so a held arrow key gives ±1 on the very frame
		/// it goes down.
		/// </summary>
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal": return Mathf.Clamp(Pair(KeyCode.RightArrow, KeyCode.LeftArrow) + Pair(KeyCode.D, KeyCode.A), -1f, 1f);
				case "Vertical": return Mathf.Clamp(Pair(KeyCode.UpArrow, KeyCode.DownArrow) + Pair(KeyCode.W, KeyCode.S), -1f, 1f);
				case "Mouse X": return s_pointerDelta.x * 0.1f;
				case "Mouse Y": return s_pointerDelta.y * 0.1f;
				case "Mouse ScrollWheel": return mouseScrollDelta.y * 0.1f;
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
		}

		static float Pair(KeyCode positive, KeyCode negative) { return (GetKey(positive) ? 1f : 0f) - (GetKey(negative) ? 1f : 0f); }

		public static Vector3 mousePosition { get { return s_pointer; } }
		public static Vector2 mouseScrollDelta { get { return s_scroll; } }
		public static string inputString { get; private set; } = "";
	}
}
