// Stands in for Unity's UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode). Scenes are
// made by builders the start (or a test) registers per scene name (stand-in only: RegisterBuilder).
// LoadScene completes on the next frame, LoadSceneAsync/UnloadSceneAsync on a later frame. A LoadScene
// called while a scene loads (from its Awake or OnEnable) completes right after it, before any Start.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	internal sealed class SceneData
	{
		internal string name;
		internal int handle;
		internal int buildIndex = -1;
		internal bool isLoaded;
	}

	/// <summary>
	/// This Scene exposes only isLoaded, handle and GetRootGameObjects. Unity's Scene also has
	/// name, path, buildIndex and IsValid.
	/// </summary>
	public struct Scene : IEquatable<Scene>
	{
		readonly SceneData _data;

		internal Scene(SceneData data) { _data = data; }

		public bool isLoaded { get { return _data != null && _data.isLoaded; } }
		public int handle { get { return _data != null ? _data.handle : 0; } }

		public GameObject[] GetRootGameObjects()
		{
			var data = _data;
			return GameObject.s_all.Where(go => go._scene == data && !go._destroyed && ReferenceEquals(go.transform._parent, null)).ToArray();
		}

		public bool Equals(Scene other) { return handle == other.handle; }
		public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
		public override int GetHashCode() { return handle; }
	}

	/// <summary>
	/// This stub offers no GetActiveScene, SetActiveScene or build-index overloads. It also lacks a
	/// one-argument LoadSceneAsync, which Unity's SceneManager has.
	/// </summary>
	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;

		internal static void RaiseLoaded(SceneData s, LoadSceneMode mode) { sceneLoaded?.Invoke(new Scene(s), mode); }
		internal static void RaiseUnloaded(SceneData s) { sceneUnloaded?.Invoke(new Scene(s)); }

		// Stand-in only: build() creates the scene's GameObjects (they belong to that scene).
		public static void RegisterBuilder(string sceneName, Action build) { SceneRegistry.Register(sceneName, build); }

		public static int sceneCount { get { return SceneRegistry.scenes.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(SceneRegistry.scenes[index]); }

		public static Scene GetSceneByName(string name)
		{
			return new Scene(SceneRegistry.scenes.FirstOrDefault(s => s.name == name));
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { SceneRegistry.QueueLoad(sceneName, mode, true); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return SceneRegistry.QueueLoad(sceneName, mode); }

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			return SceneRegistry.QueueUnload(SceneRegistry.scenes.FirstOrDefault(s => s.name == sceneName));
		}
	}

	internal static class SceneRegistry
	{
		sealed class Operation
		{
			internal SceneData scene;
			internal bool load;
			internal LoadSceneMode mode;
			internal int dueFrame;
			internal AsyncOperation async;
		}

		static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
		static readonly List<string> s_buildOrder = new List<string>();
		static readonly List<Operation> s_pending = new List<Operation>();
		static int s_nextHandle;
		static int s_loading;

		internal static readonly List<SceneData> scenes = new List<SceneData>();
		internal static SceneData active;
		internal static SceneData building;
		internal static SceneData dontDestroyOnLoad;

		static SceneRegistry() { Reset(); }

		internal static SceneData sceneForNewObjects { get { return building ?? active; } }

		internal static void Register(string name, Action build)
		{
			if (!s_builders.ContainsKey(name)) s_buildOrder.Add(name);
			s_builders[name] = build;
		}

		internal static void Reset()
		{
			s_pending.Clear();
			scenes.Clear();
			building = null;
			// The scene that is open before anything is loaded (as Unity always has one).
			active = new SceneData { name = "Untitled", handle = ++s_nextHandle, isLoaded = true };
			scenes.Add(active);
			dontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", handle = ++s_nextHandle, isLoaded = true };
		}

		internal static AsyncOperation QueueLoad(string name, LoadSceneMode mode, bool sync = false)
		{
			if (name == null || !s_builders.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
				return null;
			}
			var scene = new SceneData { name = name, handle = ++s_nextHandle, buildIndex = s_buildOrder.IndexOf(name) };
			scenes.Add(scene);
			int dueFrame = sync && s_loading > 0 ? Time.frameCount : Time.frameCount + 1;
			var op = new Operation { scene = scene, load = true, mode = mode, dueFrame = dueFrame, async = new AsyncOperation() };
			s_pending.Add(op);
			return op.async;
		}

		internal static AsyncOperation QueueUnload(SceneData scene)
		{
			if (scene == null)
			{
				Debug.LogError("Scene to unload is invalid");
				return null;
			}
			if (scenes.Count == 1)
			{
				Debug.LogError("Unloading the last loaded scene " + scene.name + ", is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
				return null;
			}
			var op = new Operation { scene = scene, load = false, dueFrame = Time.frameCount + 1, async = new AsyncOperation() };
			s_pending.Add(op);
			return op.async;
		}

		internal static void RunDueOperations()
		{
			// Again while a load queued another one that is due now.
			for (bool ran = true; ran;)
			{
				ran = false;
				foreach (var op in s_pending.ToArray())
				{
					if (op.dueFrame > Time.frameCount) continue;
					if (op.load && !op.async.allowSceneActivation)
					{
						op.async.progress = 0.9f;
						continue;
					}
					s_pending.Remove(op);
					if (op.load) Load(op.scene, op.mode);
					else Unload(op.scene);
					op.async.Complete();
					ran = true;
				}
			}
		}

		static void Load(SceneData scene, LoadSceneMode mode)
		{
			if (!scenes.Contains(scene)) return;
			if (mode == LoadSceneMode.Single)
			{
				foreach (var other in scenes.ToArray())
					if (other != scene) Unload(other);
				Time.levelLoadTime = Time.time;
			}
			building = scene;
			s_loading++;
			Messages.s_suspended++;
			try
			{
				s_builders[scene.name]();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				Messages.s_suspended--;
				building = null;
			}
			scene.isLoaded = true;
			if (mode == LoadSceneMode.Single) active = scene;
			Messages.WakePending();
			s_loading--;
			SceneManager.RaiseLoaded(scene, mode);
		}

		static void Unload(SceneData scene)
		{
			if (!scenes.Contains(scene)) return;
			foreach (var go in GameObject.s_all.ToArray())
				if (go._scene == scene && !go._destroyed && ReferenceEquals(go.transform._parent, null)) go.DestroyNow();
			scene.isLoaded = false;
			scenes.Remove(scene);
			if (active == scene) active = scenes.FirstOrDefault(s => s.isLoaded) ?? scenes.FirstOrDefault();
			SceneManager.RaiseUnloaded(scene);
		}
	}
}
