/*
 * Exposes a ClockView assigned in the inspector through a read-only property, so other code can
 * reach it through this object.
 */
using UnityEngine;

using GameViews;

public class ClockViewRef : MonoBehaviour {

    [SerializeField]
    private ClockView _clockView;
    public ClockView clockView {
        get {
            return this._clockView;
        }
    }

}
