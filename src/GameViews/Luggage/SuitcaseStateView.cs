using UnityEngine;

namespace GameViews.Luggage {
    /// <summary>
    /// One look of a suitcase (purchased, empty or ghost, idle or hovered). The suitcase shows the
    /// state view that matches its state and hides the others; showing activates the object and
    /// hiding deactivates it.
    /// </summary>
    public class SuitcaseStateView : MonoBehaviour
    {
        public void Init(SuitcaseView suitcaseView)
        {
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
