using UnityEngine;
using UnityEngine.UI;

namespace Utils.Debug.Views
{
	/// <summary>
	/// A debug view that shows a block of text, rebuilt every frame while the view is active, in a
	/// Text component on its object.
	/// </summary>
	public abstract class DebugViewTextBase : MonoBehaviour
	{
		public abstract string viewName { get; }

		protected abstract string debugText { get; }

		Text _text;

		protected virtual void Update()
		{
			if (_text == null)
			{
				_text = GetComponentInChildren<Text>();
			}
			if (_text != null)
			{
				_text.text = debugText;
			}
		}
	}
}
