/*
 * Depth-first searches of a transform hierarchy: each checks the given transform first, then
 * recurses into its children in index order and returns the first match, or null.
 * SafeGetComponentInChildren forwards to a private recursive helper that looks for a component of
 * type T; the other two match a GameObject tag or name exactly.
 */
using System;
using UnityEngine;



public class TransformUtil
{
    public TransformUtil()
    {
    }

    public static T SafeGetComponentInChildren<T>(Transform t) where T : Component
    {
        T found = InnerGetComponentInChildren<T>(t);

        return found;
    }

    private static T InnerGetComponentInChildren<T>(Transform t) where T : Component
    {
        GameObject root = t.gameObject;
        if (null == root)
        {
            return null;
        }

        T own = t.gameObject.GetComponent<T>();
        // Unity's bool conversion treats a destroyed component as missing, so only a live
        // component on this object ends the search here.
        if (!own)
        {
            for (int i = 0; i < root.transform.GetChildCount(); i++)
            {
                Transform child = root.transform.GetChild(i);
                GameObject childObject = child.gameObject;
                if ((bool)childObject)
                {
                    // Recurses before trying the next sibling, so a deep match under child 0 wins
                    // over a direct match on child 1.
                    T fromChild = InnerGetComponentInChildren<T>(child);
                    if ((bool)fromChild)
                    {
                        return fromChild;
                    }
                }
            }
        }
        else
        {
            return own;
        }

        return null;
    }

    public static Transform GetTagInChildren(Transform t, string tag)
    {
        GameObject root = t.gameObject;
        if (null == root)
        {
            return null;
        }

        // string.Equals makes the tag match exact and case-sensitive; the root itself is returned
        // before any child is searched.
        if (t.gameObject.tag.Equals(tag))
        {
            return t;
        }
        else
        {
            for (int i = 0; i < root.transform.GetChildCount(); i++)
            {
                Transform child = root.transform.GetChild(i);
                GameObject childObject = child.gameObject;
                if ((bool)childObject)
                {
                    Transform found = GetTagInChildren(child, tag);
                    if ((bool)found)
                    {
                        return found;
                    }
                }
            }
        }

        return null;
    }

    public static Transform GetNameInChildren(Transform t, string gameObjectName)
    {
        GameObject root = t.gameObject;
        if (null == root)
        {
            return null;
        }

        // As in GetTagInChildren, the root's own name is tested first and the comparison is exact
        // and case-sensitive.
        if (t.gameObject.name.Equals(gameObjectName))
        {
            return t;
        }
        else
        {
            for (int i = 0; i < root.transform.GetChildCount(); i++)
            {
                Transform child = root.transform.GetChild(i);
                GameObject childObject = child.gameObject;
                if ((bool)childObject)
                {
                    Transform found = GetNameInChildren(child, gameObjectName);
                    if ((bool)found)
                    {
                        return found;
                    }
                }
            }
        }

        return null;
    }
}
