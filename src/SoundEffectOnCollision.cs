/*
 * On each collision, plays one clip picked at random from Clips through the player's core audio
 * source, and does nothing when Clips is null or empty.
 */
using UnityEngine;
using System;

public class SoundEffectOnCollision : MonoBehaviour
{
    public AudioClip[] Clips;

    void OnCollisionEnter(Collision other)
    {
        if (Clips == null || Clips.Length == 0)
            return;

        int indexRand = UnityEngine.Random.Range(0, Clips.Length);

        AudioClip motionClip = Clips[indexRand];

        AudioSource source= GameLogic.Singleton.playerEntity.CoreAudioSource;

        source.PlayOneShot(motionClip);
    }
}
