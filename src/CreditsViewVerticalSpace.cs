/*
 * Turns a configured space value into a LayoutElement preferred height and renames the object to
 * match. For example, space 10 gives height 10 and the name "VSpace 10".
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class CreditsViewVerticalSpace : MonoBehaviour {

    [SerializeField, SetProperty("space")]
    private int _space = 10;
    public int space {
        get {
            return this._space;
        }
        private set {
            // Values are clamped to 0..200, so 250 becomes 200 and -5 becomes 0, and the layout is
            // updated at once.
            _space = Mathf.Clamp(value, 0, 200);
            SetSpace();
        }
    }

    private LayoutElement _layoutElement;
    public LayoutElement layoutElement {
        get {
            // Fetched lazily on first access; RequireComponent keeps a LayoutElement on the
            // object.
            if (this._layoutElement == null) {
                this.layoutElement = base.GetComponent<LayoutElement>();
            }
            return this._layoutElement;
        } set {
            this._layoutElement = value;
        }
    }

    public void Start() {
        SetSpace();
    }

    public void SetSpace() {
        this.layoutElement.preferredHeight = this.space;
        this.gameObject.name = "VSpace " + this.space;
    }

}
