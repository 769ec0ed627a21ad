/*
 * Pairs a name, which DoDeath searches for, with the prefab to play.
 */
using UnityEngine;

[System.Serializable]
public class DeathAnimation {
	public string name;
	public GameObject prefab;
}
