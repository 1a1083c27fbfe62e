using UnityEngine;
using Parse;

public class ParseInitialiser : MonoBehaviour
{
	/// <summary>
	/// Static, so the Parse object is made once per run even when this component is loaded again
	/// with a new scene.
	/// </summary>
	private static bool _isParseInitialised = false;
	public ParseInitializeBehaviour parseInitPrefab;

	void Awake()
	{
		if(!_isParseInitialised)
		{
			//delete Parse's internalServer file if it exists, it's not deleted and recreated with each install of the app
			var path = System.IO.Path.Combine(Application.persistentDataPath, "Parse.settings");
			if(System.IO.File.Exists(path))
			{
				System.IO.File.Delete(path);
			}

			try
			{
				var parseInit = Instantiate(parseInitPrefab);
				Object obj = parseInit.gameObject;
				obj.name = "ParseInitialiser";
				// Kept across scene loads; the static flag stops a second copy from being made.
				DontDestroyOnLoad(obj);

				// The flag is set only if creation did not throw, so a failed attempt is tried
				// again on the next Awake.
				_isParseInitialised = true;
			} 
			catch(System.Exception)
			{
				
			}
		}
	}
}
