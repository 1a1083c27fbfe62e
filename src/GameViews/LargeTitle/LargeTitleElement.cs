/*
 * Holds one title instance: text goes through a TMP_Text, the whole transform scales uniformly,
 * and showing and hiding use the Animator on the same object.
 */
using UnityEngine;
using TMPro;

namespace GameViews.LargeTitle
{
	public class LargeTitleElement : ShowHideViewUsingAnimatorBase
	{
		#region Properties
		[SerializeField]
		private TMP_Text _text;

		public string text
		{
			get { return _text.text; }
			set { _text.text = value; }
		}

		private float _scale = 0f;

		public float scale
		{
			get { return _scale; }
			set
			{
				_scale = value;

				this.gameObject.transform.localScale = new Vector3(value, value, value);
			}
		}
		#endregion

		#region Messages
#pragma warning disable 191

		void Awake()
		{
			showHideAnimator = gameObject.GetComponent<Animator>();
			// Starts the object at the stored scale, zero until set, so it stays invisible until
			// its owner assigns a scale.
			this.gameObject.transform.localScale = new Vector3(_scale, _scale, _scale);
		}
#pragma warning restore 191
		#endregion
	}
}
