/*
 * On awake, sets each listed material's render queue to the Order paired with it, so draw order
 * can be set per material in the inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RenderQueueMap
{
    public int Order;
    public Material Material;
}

public class RenderQueue : MonoBehaviour
{
    [SerializeField]
    public List<RenderQueueMap> Materials;

    private void Awake()
    {
        foreach (RenderQueueMap map in Materials)
        {
            map.Material.renderQueue = map.Order;
        }
    }
}
