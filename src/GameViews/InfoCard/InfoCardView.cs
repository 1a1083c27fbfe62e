/*
 * Base for the info card views. Setting infoCard marks the view dirty, and the next Update calls
 * the subclass's UpdateFromCurrentInfoCard once; it skips the call while no card is set. OnClicked
 * forwards the click to OnClick subscribers.
 */
using UnityEngine;
using UnityEngine.UI;
using GameData;

namespace GameViews.InfoCard {
	public abstract class InfoCardView : MonoBehaviour {
		
		public delegate void OnClickEvent(InfoCardView card);

		public event OnClickEvent OnClick;

		protected virtual void Start() {
			
		}

		protected bool dirty = true;

		protected virtual void Update() {
			if (dirty) {
				// The flag is cleared before the null check, so a dirty flag with no card is used
				// up; assigning a card later sets it again.
				dirty = false;
				if (infoCard != null) {
					UpdateFromCurrentInfoCard();
				}
			}
		}

		protected abstract void Awake();

		public virtual void OnClicked() {
			if (OnClick != null) {
				OnClick(this);
			}
		}

		private InfoCard _infoCard;
		public InfoCard infoCard {
			get => _infoCard;
			set {
				_infoCard = value;
				dirty = true;
			}
		}

		protected abstract void UpdateFromCurrentInfoCard();

	}
}
