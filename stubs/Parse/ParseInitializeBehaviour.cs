// Stand-in for the Parse SDK's ParseInitializeBehaviour: the component that holds the app's keys.
// The local store needs no keys, so they are only kept.
namespace Parse {
	public class ParseInitializeBehaviour : UnityEngine.MonoBehaviour {
	}
}
