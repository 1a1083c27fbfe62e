using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Utils
{
	/// <summary>
	/// Finding objects across every loaded scene.
	/// </summary>
	public static class GameObject
	{
		/// <summary>
		/// Matches a unique name such as "Wheel[2]": group 1 is the name, group 2 the index among
		/// same-named siblings.
		/// </summary>
		public const string nameFormatRegEx = @"^(.*)\[([0-9]+)\]$";

		/// <summary>
		/// The root objects of every loaded scene, scene by scene in load order.
		/// </summary>
		public static UnityEngine.GameObject[] FindRootGameObjects()
		{
			var roots = new List<UnityEngine.GameObject>();
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				var scene = SceneManager.GetSceneAt(i);
				if (scene.isLoaded)
				{
					roots.AddRange(scene.GetRootGameObjects());
				}
			}
			return roots.ToArray();
		}

		/// <summary>
		/// The first root object of any loaded scene with that name, or null.
		/// </summary>
		public static UnityEngine.GameObject FindRootObjectWithName(string name)
		{
			foreach (var root in FindRootGameObjects())
			{
				if (root.name == name)
				{
					return root;
				}
			}
			return null;
		}

		/// <summary>
		/// Every active component of a type that implements (or is) T, including those on objects
		/// kept across scene loads.
		/// </summary>
		public static T[] FindAllComponentsWhichImplement<T>() where T : class
		{
			var result = new List<T>();
			foreach (var component in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
			{
				var implementer = component as T;
				if (implementer != null)
				{
					result.Add(implementer);
				}
			}
			return result.ToArray();
		}
	}
}
