/*
 * Forces a garbage collection every frameFreq frames, by default every 30th.
 */
using UnityEngine;
using System;

class GarbageCollectionManager : MonoBehaviour
{
    public int frameFreq = 30;

    void Update()
    {
        if (Time.frameCount % frameFreq == 0)
        {
            GC.Collect();
        }
    }
}
