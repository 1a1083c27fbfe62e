// Stand-in for Unity's UIBehaviour: the base of the UI components, with Unity's protected virtual
// messages so that subclasses can override them.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		protected virtual void OnRectTransformDimensionsChange() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}
