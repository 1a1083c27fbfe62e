using System.Collections.Generic;
using UnityEngine;
 using System.Linq;

/// <summary>
/// We have a ~25,000 position node limitation on Vectrosity, so we use a small, fixed number of parent nodes to give the
/// illusion of having unlimited individual UI elements with draw order.
/// </summary>
public class GlobeViewUIOrderUpdater : MonoBehaviour {

    IList<Transform> children = new List<Transform>();
    IDictionary<Transform, OrderInfo> infocache = new Dictionary<Transform, OrderInfo>();
    IList<KeyValuePair<Transform, OrderInfo>> removePairs = new List<KeyValuePair<Transform, OrderInfo>>();

    /// <summary>
    /// At most this many sibling moves are made per frame, so a large reshuffle settles over
    /// several frames instead of one.
    /// </summary>
    [SerializeField] int _maxUIOrderChangesPerFrame = 7;

    private struct OrderInfo {
        public bool isTransportIcon;
        public bool isGhost;
    }

    void LateUpdate() {
        children.Clear();
        foreach (Transform child in transform) {
            if (child != null) children.Add(child);
        }
        
        // Remove cached elements that have been removed
        removePairs.Clear();
        // Destroyed transforms compare equal to null in Unity, so stale cache entries are found
        // this way and removed after the loop, since the dictionary cannot be modified while
        // enumerating it.
        foreach (KeyValuePair<Transform, OrderInfo> pair in infocache) {
            if (pair.Key == null) removePairs.Add(pair);
        }

        foreach (KeyValuePair<Transform, OrderInfo> pair in removePairs) infocache.Remove(pair);
        removePairs.Clear();

        // Here we sort the UI controls on the eventSystem layer in draw order so they handle collisions correctly
        IOrderedEnumerable<Transform> sortedChildren = children.OrderByDescending(child => {
            OrderInfo info;
            // Component lookups are cached per transform, so each child pays for GetComponent only
            // on the first frame it is seen.
            if (!infocache.TryGetValue(child, out info)) {
                info.isTransportIcon = child.GetComponent<GameViews.Globe.TransportIcon>() != null;
                info.isGhost = child.GetComponent<GameViews.Globe.Impl.GhostView>() != null;
                infocache[child] = info;
            }

            bool isTransportIcon = info.isTransportIcon;
            bool isGhost = info.isGhost;

            const float TRANSPORT_AHEAD_OF_GHOST_BY = 2f;

            // Let the transport icons stay at the end of the list (first to collide); ghost goes ahead of it as its priority
            if (isTransportIcon) return -TRANSPORT_AHEAD_OF_GHOST_BY;
            if (isGhost) {
                // Keep behind transport icons
                const float BEHIND_TRANSPORT_BY = TRANSPORT_AHEAD_OF_GHOST_BY / 2f;

                // Ghosts sort at -1 or one below their own z, whichever is lower; with z = 0.5
                // that gives -1, and with z = -3 it gives -4.
                return Mathf.Min(-BEHIND_TRANSPORT_BY, child.localPosition.z - BEHIND_TRANSPORT_BY);
            }

            return child.localPosition.z;
        });

        int index = 0;
        int numChanges = 0;

        foreach (Transform child in sortedChildren) {
            // Only children whose index differs are moved. Index keeps counting for children that
            // are already in place, so positions stay consistent with the sorted order.
            if (child.GetSiblingIndex() != index) {
                child.SetSiblingIndex(index);
                ++numChanges;
                if (numChanges >= _maxUIOrderChangesPerFrame)
                    break;
            }

            ++index;
        }
    }
}
