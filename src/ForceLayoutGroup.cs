/*
 * Presents this object to Unity's layout system as a layout group, while both layout passes do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceLayoutGroup : MonoBehaviour, ILayoutGroup {
	public void SetLayoutHorizontal() {}

	public void SetLayoutVertical() {}
}
