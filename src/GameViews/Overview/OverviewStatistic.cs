/*
 * One carousel entry in the overview footer. It plays show and hide animations, destroys its own
 * object once hiding completes, and forwards clicks to its overview only while fully shown.
 */
using UnityEngine;

using TMPro;

namespace GameViews.Overview
{
	public class OverviewStatistic : ShowHideViewUsingAnimatorBase
	{
		public OverviewView overviewView;
		public TMP_Text text;

		/// <summary>
		/// True only between the fully-shown begin and end hooks, and it gates clicks.
		/// </summary>
		public bool fullyShown = false;

		public void Awake()
		{
			showHideAnimator = GetComponent<Animator>();
			text = GetComponentInChildren<TMP_Text> ();
		}

		protected override void OnFullyHiddenBegin()
		{
			base.OnFullyHiddenBegin();

			// Because the entry destroys itself here, the overview only has to call Hide on the
			// old entry.
			Destroy(gameObject);
		}
		
		protected override void OnFullyShownBegin ()
		{
			fullyShown = true;
			base.OnFullyShownBegin();
		}

		protected override void OnFullyShownEnd ()
		{
			fullyShown = false;
			base.OnFullyShownEnd();
		}
		
		public void OnClicked ()
		{
			if(fullyShown)
				overviewView.ClickedOverviewStatistic(this);
		}
	}
}
