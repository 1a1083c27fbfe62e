using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The player loop's input feed: the stand-in for a screen, a mouse and a keyboard, in text.
/// A line is `wait <seconds>`, `key <KeyCode>[+<KeyCode>...]`, `click [right|middle] <path>`,
/// `drag [right|middle] <path> <path>`, `scroll <path> <notches>`, `screen`, `quit`, or a typed command
/// for the game's debug console.
/// </summary>
public class InputFeed
{
	/// <summary>
	/// The number of pointer moves between a drag's press and release.
	/// </summary>
	const int kDragFrames = 10;
	// The mouse buttons a click or drag may name before its paths (the main button when none is named).
	static readonly string[] kButtons = { "left", "right", "middle" };

	readonly TextWriter _output;

	public InputFeed(TextWriter output)
	{
		_output = output;
	}

	/// <summary>Runs one line; false when the feed should stop.</summary>
	public bool Run(string line)
	{
		// A blank line runs nothing and keeps the feed going.
		line = line.Trim();
		if (line.Length == 0)
			return true;
		int space = line.IndexOf(' ');
		// The verb is matched case-sensitively, so "Quit" goes to the console.
		string verb = space < 0 ? line : line.Substring(0, space);
		string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
		switch (verb)
		{
			case "quit":
				return false;
			case "wait":
				float seconds;
				// Invariant culture, so "1.5" parses the same in every locale.
				if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					_output.WriteLine("wait takes seconds, e.g. wait 1");
				else
					EngineLoop.RunSeconds(seconds);
				break;
			case "key":
				// Keys joined by '+' are held down together.
				var keys = new List<KeyCode>();
				foreach (string name in rest.Split('+'))
				{
					KeyCode key;
					// Names match ignoring case, and a number is also accepted as a key code.
					if (!Enum.TryParse(name, true, out key))
					{
						_output.WriteLine("no such key: " + name);
						// One unknown name drops the whole line before any key is pressed.
						return true;
					}
					keys.Add(key);
				}
				// All keys go down in one frame and up in the next, so the game sees them held
				// together for exactly one frame.
				keys.ForEach(key => Input.SimulateKey(key, true));
				EngineLoop.RunFrame();
				keys.ForEach(key => Input.SimulateKey(key, false));
				EngineLoop.RunFrame();
				break;
			case "click":
				// A single click path is not split, so it may contain spaces without quotes.
				int clickButton = Button(ref rest);
				Click(rest, clickButton);
				break;
			case "drag":
				int dragButton = Button(ref rest);
				List<string> paths = SplitPaths(rest);
				if (paths.Count != 2)
					_output.WriteLine("drag takes two paths");
				else
					Drag(paths[0], paths[1], dragButton);
				break;
			case "scroll":
				List<string> words = SplitPaths(rest);
				float notches;
				// The path may be quoted when it has spaces: scroll "A B/C" 2.
				if (words.Count != 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out notches))
					_output.WriteLine("scroll takes a path and notches, e.g. scroll GameViews/GlobeView/3D/Earth 1");
				else
					Scroll(words[0], notches);
				break;
			case "screen":
				PrintScreen();
				break;
			default:
				// Any other verb, and any wrong-case verb, is handed whole to the debug console.
				_output.WriteLine(ConsoleFeed.Run(line));
				break;
		}
		// Also stops once the game itself has asked to quit.
		return !Application.quitRequested;
	}

	/// <summary>Takes a leading button word off the line: 0 main, 1 right, 2 middle.</summary>
	static int Button(ref string rest)
	{
		int space = rest.IndexOf(' ');
		// A button word counts only when more text follows it: "click right" alone treats "right"
		// as the path. "left" gives 0, the same as no word.
		int button = space < 0 ? -1 : Array.IndexOf(kButtons, rest.Substring(0, space));
		if (button < 0)
			return 0;
		rest = rest.Substring(space + 1).Trim();
		return button;
	}

	void Click(string path, int button)
	{
		Vector3? position = ScreenPositionOf(path);
		if (position == null)
			return;
		// Move, press, release, each in its own frame, so hover, down and up reach the UI as
		// separate events.
		Input.SimulatePointer(position.Value, false, button);
		EngineLoop.RunFrame();
		Input.SimulatePointer(position.Value, true, button);
		EngineLoop.RunFrame();
		Input.SimulatePointer(position.Value, false, button);
		EngineLoop.RunFrame();
	}

	void Drag(string fromPath, string toPath, int button)
	{
		Vector3? from = ScreenPositionOf(fromPath);
		Vector3? to = ScreenPositionOf(toPath);
		if (from == null || to == null)
			return;
		Input.SimulatePointer(from.Value, false, button);
		EngineLoop.RunFrame();
		Input.SimulatePointer(from.Value, true, button);
		EngineLoop.RunFrame();
		// Step i is i/10 of the way, so step 5 is halfway and step 10 lands on the target before
		// the release.
		for (int i = 1; i <= kDragFrames; i++)
		{
			Input.SimulatePointer(Vector3.Lerp(from.Value, to.Value, (float)i / kDragFrames), true, button);
			EngineLoop.RunFrame();
		}
		Input.SimulatePointer(to.Value, false, button);
		EngineLoop.RunFrame();
	}

	/// <summary>The pointer over the path, then the wheel turned by these notches.</summary>
	void Scroll(string path, float notches)
	{
		Vector3? position = ScreenPositionOf(path);
		if (position == null)
			return;
		// The pointer is moved first so the wheel goes to what is under it.
		Input.SimulatePointer(position.Value, false);
		EngineLoop.RunFrame();
		Input.SimulateScroll(new Vector2(0f, notches));
		EngineLoop.RunFrame();
	}

	static List<string> SplitPaths(string text)
	{
		// Paths with spaces are written in double quotes.
		var paths = new List<string>();
		int i = 0;
		while (i < text.Length)
		{
			if (text[i] == ' ')
			{
				i++;
				continue;
			}
			// A quoted word ends at the next quote, any other word at the next space; an unclosed
			// quote runs to the end. Example: "A B" C gives [A B, C].
			char end = text[i] == '"' ? '"' : ' ';
			int start = end == '"' ? i + 1 : i;
			int stop = text.IndexOf(end, start);
			if (stop < 0)
				stop = text.Length;
			paths.Add(text.Substring(start, stop - start));
			// Skips past the closing quote or space.
			i = stop + 1;
		}
		return paths;
	}

	Vector3? ScreenPositionOf(string path)
	{
		// Click passes its path unsplit, so surrounding quotes are removed here.
		GameObject target = Find(path.Trim('"'));
		if (target == null)
		{
			_output.WriteLine("nothing active at " + path);
			return null;
		}
		var rect = target.transform as RectTransform;
		// UI objects are pointed at the centre of their screen rect; other objects go through the
		// main camera.
		if (rect != null)
		{
			Vector2 centre = RectTransformUtility.GetScreenRect(rect).center;
			return new Vector3(centre.x, centre.y, 0f);
		}
		if (Camera.main == null)
		{
			_output.WriteLine("no camera sees " + path);
			return null;
		}
		Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
		// An object whose centre is off the screen (the globe seen close up) is pointed at where the
		// middle of the screen meets it.
		if (point.z < 0f || !new Rect(0, 0, Screen.width, Screen.height).Contains(point))
		{
			var middle = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			RaycastHit hit;
			// Used only when the ray from the middle hits this object's own collider; otherwise
			// the off-screen point is returned as it is.
			if (Physics.Raycast(Camera.main.ScreenPointToRay(middle), out hit) && hit.collider.gameObject == target)
				return middle;
		}
		// Can lie off the screen.
		return point;
	}

	static GameObject Find(string path)
	{
		string[] names = path.Split('/');
		foreach (GameObject root in Roots())
		{
			// Only active objects match. A root with the right name but without the rest of the
			// path does not stop the search, and the next root is tried.
			if (root.name != names[0] || !root.activeInHierarchy)
				continue;
			Transform found = root.transform;
			for (int i = 1; i < names.Length && found != null; i++)
				found = ActiveChild(found, names[i]);
			if (found != null)
				return found.gameObject;
		}
		return null;
	}

	static Transform ActiveChild(Transform parent, string name)
	{
		foreach (Transform child in parent)
			if (child.name == name && child.gameObject.activeInHierarchy)
				return child;
		return null;
	}

	static IEnumerable<GameObject> Roots()
	{
		// Covers every loaded scene, so additively loaded scenes are searched too.
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			Scene scene = SceneManager.GetSceneAt(i);
			if (scene.isLoaded)
				foreach (GameObject root in scene.GetRootGameObjects())
					yield return root;
		}
	}

	/// <summary>Prints what a player would see: the main camera's view, texts, and what can be clicked or dragged.</summary>
	void PrintScreen()
	{
		Camera camera = Camera.main;
		if (camera != null)
		{
			Transform view = camera.transform;
			RaycastHit hit;
			string looking = Physics.Raycast(new Ray(view.position, view.forward), out hit)
				? "looks at " + hit.point.ToString("F2") + ", " + hit.distance.ToString("F2", CultureInfo.InvariantCulture) + " away"
				: "looks along " + view.forward.ToString("F2");
			_output.WriteLine("camera " + camera.name + ": at " + view.position.ToString("F2") + ", " + looking);
		}
		// Only active roots are printed, and under them only active children, so the listing
		// matches what Find can reach.
		foreach (GameObject root in Roots())
			if (root.activeInHierarchy)
				PrintObject(root.transform, root.name);
	}

	void PrintObject(Transform transform, string path)
	{
		GameObject gameObject = transform.gameObject;
		Text text = gameObject.GetComponent<Text>();
		// Disabled or empty texts are left out.
		if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
			_output.WriteLine(path + ": \"" + text.text + "\"");
		TMPro.TMP_Text tmpText = gameObject.GetComponent<TMPro.TMP_Text>();
		if (tmpText != null && tmpText.enabled && !string.IsNullOrEmpty(tmpText.text))
			_output.WriteLine(path + ": \"" + tmpText.text + "\"");
		string control = Control(gameObject);
		if (control != null)
			_output.WriteLine("[" + control + "] " + path);
		foreach (Transform child in transform)
			if (child.gameObject.activeSelf)
				PrintObject(child, path + "/" + child.name);
	}

	static string Control(GameObject gameObject)
	{
		// Toggle and Slider come before Selectable because they are Selectables too and report
		// their own state.
		Toggle toggle = gameObject.GetComponent<Toggle>();
		if (toggle != null && toggle.IsInteractable())
			return "toggle " + (toggle.isOn ? "on" : "off");
		Slider slider = gameObject.GetComponent<Slider>();
		if (slider != null && slider.IsInteractable())
			return "slider " + slider.value.ToString(CultureInfo.InvariantCulture);
		Selectable selectable = gameObject.GetComponent<Selectable>();
		if (selectable != null)
			return selectable.IsInteractable() ? "click" : null;
		if (gameObject.GetComponent<IDragHandler>() != null)
			return "drag";
		if (gameObject.GetComponent<IPointerClickHandler>() != null || gameObject.GetComponent<IPointerDownHandler>() != null
			|| gameObject.GetComponent<Collider>() != null)
			return "click";
		return null;
	}
}
