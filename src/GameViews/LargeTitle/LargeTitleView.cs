/*
 * Shows a large title by creating a new LargeTitleElement from a prefab each time the view is
 * shown, placed under the LargeTitleView child of its canvas. On hide, the current element is told
 * to hide and moved to a list of outgoing elements, which keep animating out even while a newer
 * title is showing. Each update destroys the outgoing elements that are no longer visible. Text
 * and scale set on the view are stored and pushed to the current element, and the reported alpha
 * is the highest of all live elements.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameViews.LargeTitle
{
	public class LargeTitleView : ShowHideViewBase, ILargeTitleView
	{
		#region Properties
		public LargeTitleElement titleElementPrefab;

		private string _titleText;

		public string titleText
		{
			get { return _titleText; }
			set
			{
				_titleText = value;

				if (_currTitleElement != null)
					_currTitleElement.text = _titleText;
			}
		}

		private float _scale = 1f;

		public float scale
		{
			get { return _scale; }
			set
			{
				_scale = value;

				if (_currTitleElement != null)
					_currTitleElement.scale = value;
			}
		}
		#endregion

		#region Variables
		private LargeTitleElement _currTitleElement;

		private IList<LargeTitleElement> _prevTitleElements = new List<LargeTitleElement>();

		private GameObject _largeTitleObj;
		#endregion

		#region Methods
		public override float GetShownAlpha()
		{
			float alpha = _currTitleElement != null ? _currTitleElement.GetShownAlpha() : 0f;

			foreach (LargeTitleElement prevTitleElement in _prevTitleElements)
				alpha = Mathf.Max(alpha, prevTitleElement.GetShownAlpha());

			return alpha;
		}

		protected override void OnShownValueChanged()
		{
			if (isShown)
			{
				_currTitleElement = Instantiate(titleElementPrefab);
				_currTitleElement.transform.SetParentKeepingLocalTransform(_largeTitleObj.transform);
				_currTitleElement.text = titleText;
				_currTitleElement.scale = scale;
				_currTitleElement.isShown = true;
			}
			else
			{
#pragma warning disable 618
				// Assumes a show came first; without one the current element is null here.
				_currTitleElement.isShown = false;
				_prevTitleElements.Add(_currTitleElement);
#pragma warning restore 618
				_currTitleElement = null;
			}
		}
		#endregion

		#region Messages
#pragma warning disable 191

		void Awake()
		{
			var largeTitleViewCanvas = gameObject.FindChildWithName("LargeTitleViewCanvas");
			_largeTitleObj = largeTitleViewCanvas.FindChildWithName("LargeTitleView");
		}

		protected override void OnViewUpdate()
		{
			// Collected first and removed afterwards because the list cannot be changed while it
			// is being iterated.
			IList<LargeTitleElement> elementsToRemove = new List<LargeTitleElement>();

			foreach (LargeTitleElement prevTitleElement in _prevTitleElements)
				if (!prevTitleElement.isVisible)
					elementsToRemove.Add(prevTitleElement);
			
			foreach (LargeTitleElement element in elementsToRemove)
			{
				Destroy(element.gameObject);
				_prevTitleElements.Remove(element);
			}
		}
#pragma warning restore 191
		#endregion
	}
}
