/*
 * Extension methods that search a GameObject, its direct children, its whole subtree or its chain
 * of parents for components, including ones matched only by an interface through an as cast over
 * every attached Component. The recursive child searches descend depth first through
 * FindChildGameObjects, and the parent searches climb through GetParent starting at the object
 * itself, so results run from the starting object outward. GetUniqueName and
 * GetChildFromUniqueName form a pair: the first tags a child with a bracketed count of earlier
 * same-named siblings, the second splits that form with Utils.GameObject.nameFormatRegEx and
 * counts siblings again. GetFullName builds paths from the root down, and DestroyOnMainThread
 * hands destruction to TaskUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DalbeVel.Utils.Tasks;
using UnityEngine;

// Some useful wrapper functions around GameObject
// Including finding parents/child objects that implement certain components and/or interfaces
// You can also get unique names for child objects and search with those names 
// Also there's a handy function for getting game objects' full path names
public static class GameObjectExtensions
{
    /// <summary>
    /// GetComponentsInChildren also returns matches on the object itself and on deeper descendants,
    /// and skips inactive children because includeInactive is not passed, so only the parent check
    /// below narrows the result to direct children.
    /// </summary>
    public static T GetComponentInImmediateChildren<T>(this GameObject go) where T : Component
    {
        T component = null;
        var components = go.GetComponentsInChildren<T>();
        if (components != null && components.Length > 0)
        {
            // The first match on a direct child wins; null when matches exist only deeper down.
            component = components.FirstOrDefault(c => c.transform.parent == go.transform);
        }

        return component;
    }

    public static T[] GetComponentsInImmediateChildren<T>(this GameObject go) where T : Component
    {
        // Keeps every direct-child match in the order GetComponentsInChildren returns them; an
        // empty array when none exist.
        return go.GetComponentsInChildren<T>().Where(c => c.transform.parent == go.transform).ToArray();
    }

    #region Implementers
    /// <summary>
    /// Returns the first component in GetComponents order that the cast accepts, so base classes
    /// match as well as interfaces; a null or destroyed object fails Unity's bool test and yields
    /// null.
    /// </summary>
    public static InterfaceType GetComponentWhichImplements<InterfaceType>(this GameObject gameObject) where InterfaceType : class
    {
        if (gameObject)
        {
            foreach (Component component in gameObject.GetComponents<Component>())
            {
                InterfaceType match = component as InterfaceType;
                if (match != null)
                {
                    return match;
                }
            }
        }

        return null;
    }

    public static InterfaceType[] GetComponentsWhichImplement<InterfaceType>(this GameObject gameObject) where InterfaceType : class
    {
        List<InterfaceType> result = new List<InterfaceType>();
        if (gameObject)
        {
            foreach (Component component in gameObject.GetComponents<Component>())
            {
                InterfaceType match = component as InterfaceType;
                if (match != null)
                {
                    result.Add(match);
                }
            }
        }
        return result.ToArray();
    }
    #endregion

    #region Recursive Implementers
    /// <summary>
    /// Depth first: the object's own components, then each child's whole subtree before the next
    /// sibling. A null object finds nothing itself, but FindChildGameObjects(null) then yields the
    /// root objects, so the search covers the scene from the top.
    /// </summary>
    public static InterfaceType GetComponentWhichImplementsRecursive<InterfaceType>(this GameObject gameObject) where InterfaceType : class
    {
        var comp = GetComponentWhichImplements<InterfaceType>(gameObject);

        if (comp == null)
        {
            foreach (GameObject childGameObject in FindChildGameObjects(gameObject))
            {
                comp = GetComponentWhichImplementsRecursive<InterfaceType>(childGameObject);

                if (comp != null)
                {
                    break;
                }
            }
        }

        return comp;
    }

    public static InterfaceType[] GetComponentsWhichImplementRecursive<InterfaceType>(this GameObject gameObject) where InterfaceType : class
    {
        // Order is own matches first, then each child subtree in sibling order; a null start
        // collects from every root object.
        var components = new List<InterfaceType>(GetComponentsWhichImplement<InterfaceType>(gameObject));

        foreach (GameObject childGameObject in FindChildGameObjects(gameObject))
        {
            components.AddRange(GetComponentsWhichImplementRecursive<InterfaceType>(childGameObject));
        }

        return components.ToArray();
    }
    #endregion

    public static GameObject[] FindChildGameObjects(this GameObject parentObject)
    {
        if (parentObject != null)
        {
            var result = new List<GameObject>();

            // Iterating a Transform visits only its direct children, in sibling order.
            foreach (Transform transform in parentObject.transform)
            {
                GameObject childObject = transform.gameObject;
                result.Add(childObject);
            }

            return result.ToArray();
        }

        // The null fallback lets the recursive searches and GetUniqueName work on scene roots.
        return Utils.GameObject.FindRootGameObjects();
    }

    #region Recursive Parent Finders
    public static ComponentType GetComponentRecursiveParents<ComponentType>(this GameObject self) where ComponentType : Component
    {
        // The loop starts at self, so a match on the object itself beats any ancestor; GetParent
        // returning null at the root ends it.
        for (GameObject parent = self; parent != null; parent = parent.GetParent())
        {
            var component = parent.GetComponentWhichImplements<ComponentType>();
            if (component != null)
            {
                return component;
            }
        }

        return default(ComponentType);
    }

    public static InterfaceType GetComponentWhichImplementsRecursiveParents<InterfaceType>(this GameObject self) where InterfaceType : class
    {
        for (GameObject parent = self; parent != null; parent = parent.GetParent())
        {
            var component = parent.GetComponentWhichImplements<InterfaceType>();
            if (component != null)
            {
                return component;
            }
        }

        return null;
    }

    public static ComponentType[] GetComponentsRecursiveParents<ComponentType>(this GameObject self) where ComponentType : Component
    {
        IList<ComponentType> result = new List<ComponentType>();

        // Matches accumulate nearest first: self, then parent, up to the root.
        for (GameObject parent = self; parent != null; parent = parent.GetParent())
        {
            var components = parent.GetComponents<ComponentType>();
            if (components != null)
            {
                result.AddRange(components.ToList());
            }
        }

        return result.ToArray();
    }

    public static InterfaceType[] GetComponentsWhichImplementsRecursiveParents<InterfaceType>(this GameObject self) where InterfaceType : class
    {
        IList<InterfaceType> result = new List<InterfaceType>();

        for (GameObject parent = self; parent != null; parent = parent.GetParent())
        {
            var components = parent.GetComponentsWhichImplement<InterfaceType>();
            if (components != null)
            {
                result.AddRange(components);
            }
        }

        return result.ToArray();
    }
    #endregion

    #region Parent Traversing
    public static void TraverseParentsInclusive(this GameObject self, Func<GameObject, bool> traverseFunc)
    {
        // Stops as soon as traverseFunc returns false; return true to keep climbing.
        for (GameObject parent = self; parent != null; parent = parent.GetParent())
        {
            if (!traverseFunc(parent))
            {
                break;
            }
        }
    }

    public static void TraverseParentsExclusive(this GameObject self, Func<GameObject, bool> traverseFunc)
    {
        // Starts at the parent, so self is never passed in and a root object makes no calls.
        for (GameObject parent = self.GetParent(); parent != null; parent = parent.GetParent())
        {
            if (!traverseFunc(parent))
            {
                break;
            }
        }
    }
    #endregion

    #region Get Child Objects
    public static GameObject FindChildWithName(this GameObject parentObject, string childName)
    {
        // Only direct children are checked, with an exact, case-sensitive name comparison.
        foreach (Transform transform in parentObject.transform)
        {
            GameObject childObject = transform.gameObject;
            if (childObject.name == childName)
            {
                return childObject;
            }
        }

        return null;
    }

    public static GameObject[] FindChildrenWithName(this GameObject parentObject, string childName)
    {
        List<GameObject> result = new List<GameObject>();

        foreach (Transform transform in parentObject.transform)
        {
            GameObject childObject = transform.gameObject;
            if (childObject.name == childName)
            {
                result.Add(childObject);
            }
        }

        return result.ToArray();
    }

    public static GameObject GetParent(this GameObject gameObject)
    {
        // Null for root objects, which ends every upward loop in this class.
        if (gameObject.transform.parent)
        {
            return gameObject.transform.parent.gameObject;
        }

        return null;
    }

    public static string GetUniqueName(this GameObject gameObject)
    {
        var parentGameObject = gameObject.GetParent();
        var childGameObjects = parentGameObject.FindChildGameObjects();

        // Counts same-named siblings before this one. With siblings A, B, A, A, the last A passes
        // A and A before breaking on itself, giving "A[2]"; a root object is numbered among the
        // root objects.
        int count = 0;
        foreach (var childGameObject in childGameObjects)
        {
            if (childGameObject.GetInstanceID() == gameObject.GetInstanceID())
            {
                break;
            }

            if (childGameObject.name == gameObject.name)
            {
                count += 1;
            }
        }

        return gameObject.name + "[" + count + "]";
    }

    // Returns null if no child game objects with matching name were found
    public static GameObject GetChildFromUniqueName(this GameObject parentObject, string uniqueName)
    {
        // Group 1 is taken as the name and group 2 as the index; if the match fails, group 2 is
        // empty and Convert.ToInt32 throws a FormatException.
        var matches = Regex.Match(uniqueName, Utils.GameObject.nameFormatRegEx);
        var name = matches.Groups[1].Value;
        var uniqueNameIndex = Convert.ToInt32(matches.Groups[2].Value);
        
        var childGameObjects = parentObject.FindChildGameObjects();

        // count advances only on name matches, so index n picks the (n+1)th child with that name,
        // mirroring GetUniqueName: "A[2]" over A, B, A, A returns the fourth child.
        int count = 0;
        foreach (var childGameObject in childGameObjects)
        {
            if (childGameObject.name == name)
            {
                if (count == uniqueNameIndex)
                {
                    return childGameObject;
                }
                count += 1;
            }
        }

        return null;
    }
    #endregion

    public static string GetFullName(this GameObject gameObject, string nameSeparator = ".")
    {
        string fullname = gameObject.name;
        // Each ancestor's name is prepended, so Root > Arm > Hand gives "Root.Arm.Hand".
        for (GameObject parent = gameObject.GetParent(); parent != null; parent = parent.GetParent())
        {
            fullname = parent.name + nameSeparator + fullname;
        }

        return fullname;
    }

    public static string GetFullName(this MonoBehaviour component, string nameSeparator = ".")
    {
        var gameObject = component.gameObject;
        // The type name is always joined with ".", whatever the separator: with "/" this gives
        // "Root/Arm.Mover".
        return gameObject.GetFullName(nameSeparator) + "." + component.GetType().Name;
    }

    public static void DestroyOnMainThread(this GameObject gameObject)
    {
        // Unity's != null also skips destroyed objects; the lambda captures the object, so
        // destruction happens when TaskUtils runs the queued action, not during this call.
        if (gameObject != null)
        {
            TaskUtils.RunOnMainThread(() => UnityEngine.Object.Destroy(gameObject));
        }
    }
}
