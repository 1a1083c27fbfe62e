/*
 * Keeps exactly one GhostView per current ghost group. Each Update regroups the ghosts, destroys
 * the views whose group disappeared and creates views for new groups. A new view skips the fade-in
 * when any of its ghosts belonged to a group that had a view last frame. That way regrouping
 * neither blinks nor fades, while groups of newly seen ghosts fade in.
 */
using System.Collections.Generic;
using GameData.Multiplayer;
using GameResources.MapData;
using System.Linq;
using UnityEngine;

namespace GameViews.Globe.Impl {
public class GhostsView : MonoBehaviour {
	public GameObject uiCanvas;
	public Transform earthTransform;
	public GhostView ghostViewPrefab;

	public IGhostGrouping ghostGrouping {
		get => _ghostGrouping;
	}

	private void Awake() {
	}

	private void Update() {
		_ghostGrouping.UpdateGroupings();
		UpdateGhostViewsToMatchGroupings();
	}

	private void UpdateGhostViewsToMatchGroupings() {
		// This must be gathered before removals: it lists every ghost covered by a view from the
		// previous frame.
		ICollection<Ghost> ghostsNeedingNewViews =
			_ghostViews.Keys
			   .CopyShallow()
			   .ToList()
			   .SelectMany((currGroup) => currGroup.ghosts)
			   .ToList();

		var currGroups = _ghostGrouping.currentGroups;

		// Remove deprecated ghost views
		foreach (var ghostGroup in _ghostViews.Keys.CopyShallow()) {
			// Contains matches group objects, so a regrouped set with new members counts as a new
			// group.
			if (!currGroups.Contains(ghostGroup)) {
				RemoveViewForGroup(ghostGroup);
			}
		}

		// Add missing ghost views
		foreach (var currGroup in currGroups) {
			if (!_ghostViews.ContainsKey(currGroup)) {
				bool isFirstForGhost = false;
				foreach (var ghost in currGroup.ghosts) {
					if (ghostsNeedingNewViews.Contains(ghost)) {
						isFirstForGhost = true;
						break;
					}
				}

				AddViewForGroup(currGroup, isFirstForGhost);
			}
		}
	}

	private GhostView AddViewForGroup(IGhostGroup group, bool addImmediately) {
		GhostView ghostView = Instantiate(ghostViewPrefab);
		ghostView.transform.SetParentKeepingLocalTransform(transform);
		ghostView.earthTransform = earthTransform;
		ghostView.ghostGroup = group;

		if (addImmediately) {
			ghostView.ShowImmediately();
		}

		_ghostViews[group] = ghostView;
		return ghostView;
	}

	private void RemoveViewForGroup(IGhostGroup group) {
		Destroy(_ghostViews[group].gameObject);
		_ghostViews.Remove(group);
	}

	private GhostGrouping _ghostGrouping = new GhostGrouping();
	private IDictionary<IGhostGroup, GhostView> _ghostViews = new Dictionary<IGhostGroup, GhostView>();
}
}
