/*
 * Serializable pairing of a numeric Id with a checkpoint GameObject.
 */
using System;
using UnityEngine;



[Serializable]
public class PlayerCheckpoint
{
    public int Id;

    public GameObject checkpoint;
}
